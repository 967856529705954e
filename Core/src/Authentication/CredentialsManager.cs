using System.Linq;
using APICommon.Authentication;

namespace Core.Authentication
{
    /// <summary>
    /// The store logins that the app keeps for the user in the database, by the wallet key that
    /// a store's configuration names.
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
            return _dataAccessManager.LoadCredentials(walletKey);
        }

        /// <summary>
        /// The store whose configuration names the wallet key; null when none does.
        /// </summary>
        public static WalletInfo GetWalletInfo(string walletKey)
        {
            var configuration = _dataAccessManager.LoadDatasourceConfigurations().FirstOrDefault(c => c.WalletKey == walletKey);
            return configuration == null ? null : new WalletInfo { StoreName = configuration.Name };
        }

        public static void UpdateCredentials(string walletKey, string username, string password)
        {
            _dataAccessManager.SaveCredentials(walletKey, username, password);
        }

        public static void RemoveCredentials(string walletKey)
        {
            _dataAccessManager.RemoveCredentials(walletKey);
        }
    }
}
