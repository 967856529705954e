using System;
using APICommon.Authentication;

namespace Core.Authentication
{
    /// <summary>
    /// The store logins that the app keeps for the user.
    /// </summary>
    public static class CredentialsManager
    {
        private static DataAccessManager _dataAccessManager;

        public static void Initialise(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        public static CredentialsModel GetCredentials(string walletKey)
        {
            throw new NotImplementedException();
        }

        public static WalletInfo GetWalletInfo(string walletKey)
        {
            throw new NotImplementedException();
        }

        public static void UpdateCredentials(string walletKey, string username, string password)
        {
            throw new NotImplementedException();
        }

        public static void RemoveCredentials(string walletKey)
        {
            throw new NotImplementedException();
        }
    }
}
