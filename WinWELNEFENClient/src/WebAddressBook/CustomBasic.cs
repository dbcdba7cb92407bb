using System;
using System.Net;
using System.Text;

namespace WinWELNEFENClient.WebAddressBook
{
    /// <summary>
    /// The Basic authentication WebAddressBook registers in place of the built-in one: on the
    /// server's Basic challenge it answers with the cached MDN and login token, UTF-8 and base64.
    /// </summary>
    public class CustomBasic : IAuthenticationModule
    {
        public string AuthenticationType
        {
            get { return "Basic"; }
        }

        public bool CanPreAuthenticate
        {
            get { return true; }
        }

        public Authorization Authenticate(string challenge, WebRequest request, ICredentials credentials)
        {
            return challenge != null && challenge.TrimStart().StartsWith(AuthenticationType, StringComparison.OrdinalIgnoreCase) ? PreAuthenticate(request, credentials) : null;
        }

        public Authorization PreAuthenticate(WebRequest request, ICredentials credentials)
        {
            NetworkCredential credential = credentials == null ? null : credentials.GetCredential(request.RequestUri, AuthenticationType);
            if (credential == null)
                return null;
            return new Authorization(AuthenticationType + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password)));
        }
    }
}
