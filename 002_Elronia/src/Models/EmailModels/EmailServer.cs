/*
 * Pairs a server string with an int port; neither is checked.
 */
namespace Elronia.Models.EmailModels
{
    public class EmailServer
    {
        public string Server { get; set; }

        public int Port { get; set; }
    }
}
