// Stand-in for the WSE 2.0 username token (Microsoft.Web.Services2): a wsse:UsernameToken as the
// OASIS UsernameToken Profile 1.0 writes it, with the password in plain text.
using System;
using System.Security.Cryptography;
using System.Xml;

namespace Microsoft.Web.Services2.Security.Tokens
{
    /// <summary>
    /// Builds a wsse:UsernameToken element with the username, the plain-text password, a new random
    /// 16-byte nonce and a Created time; the PasswordOption argument is ignored.
    /// </summary>
    public enum PasswordOption
    {
        SendPlainText
    }

    public class UsernameToken
    {
        private const string PasswordTextType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";

        private string username;
        private string password;

        public UsernameToken(string username, string password, PasswordOption passwordOption)
        {
            this.username = username;
            this.password = password;
        }

        internal XmlElement GetXml(XmlDocument document, DateTime now)
        {
            XmlElement token = document.CreateElement("wsse", "UsernameToken", Security.SecextNamespace);
            XmlElement name = document.CreateElement("wsse", "Username", Security.SecextNamespace);
            name.InnerText = username;
            token.AppendChild(name);
            XmlElement secret = document.CreateElement("wsse", "Password", Security.SecextNamespace);
            secret.SetAttribute("Type", PasswordTextType);
            secret.InnerText = password;
            token.AppendChild(secret);
            byte[] nonce = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(nonce);
            XmlElement nonceElement = document.CreateElement("wsse", "Nonce", Security.SecextNamespace);
            nonceElement.InnerText = Convert.ToBase64String(nonce);
            token.AppendChild(nonceElement);
            token.AppendChild(Security.Utility(document, "Created", now));
            return token;
        }
    }
}
