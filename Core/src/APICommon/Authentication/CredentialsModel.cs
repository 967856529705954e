/*
 * Holds a user name and password; HasCredentials requires both to be non-empty.
 */
namespace APICommon.Authentication
{
    public class CredentialsModel
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool HasCredentials()
        {
            return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
        }
    }
}
