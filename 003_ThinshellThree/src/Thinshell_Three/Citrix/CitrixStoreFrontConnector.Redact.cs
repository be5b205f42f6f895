using System.Text.RegularExpressions;

namespace Thinshell_Three.Citrix
{
    partial class CitrixStoreFrontConnector
    {
        /// <summary>
        /// Blanks every password in a request body before it is logged: the form fields password, passwd,
        /// oldPassword, newPassword and confirmPassword, and the gateway's password-change response.
        /// </summary>
        string RedactPass(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            return Regex.Replace(xml, @"(^|&)(\w*pass\w*|response)=[^&]*", "$1$2=", RegexOptions.IgnoreCase);
        }
    }
}
