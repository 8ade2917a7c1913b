/*
 * Trims the input and reports whether it matches: a local part, @, one or more dot-ended domain
 * labels, and a final alphanumeric label of at least two characters.
 */
using System;
using System.Text.RegularExpressions;
namespace Elronia
{
    public class RegexEmailFormat
    {
        public bool RegexEmail(string email)
        {
            string emailPattern = email.Trim();
            //此为验证邮箱的正则表达式
            Regex regexEmail = new Regex(@"^([a-zA-Z0-9_\.\-])+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9]{2,})$");
            if (regexEmail.IsMatch(emailPattern))
                return true;
            return false;
        }
    }
}
