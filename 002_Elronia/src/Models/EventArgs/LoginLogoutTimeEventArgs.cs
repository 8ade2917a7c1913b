/*
 * Carries a Jid with its last login and logout times, both as unparsed strings.
 */
using System;
namespace Elronia.Models.EventArgs
{
    public class LoginLogoutTimeEventArgs
    {
        public string Jid { get; set; }
        public string LastLogin { get; set; }
        public string LastLogout { get; set; }
    }
}
