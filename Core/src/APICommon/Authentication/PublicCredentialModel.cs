namespace APICommon.Authentication
{
    /// <summary>
    /// A managed login as it may be shown: the wallet and its user name, never the password.
    /// </summary>
    public class PublicCredentialModel
    {
        public PublicCredentialModel(string walletKey, WalletInfo walletInfo, string username)
        {
            WalletKey = walletKey;
            WalletInfo = walletInfo;
            Username = username;
        }

        public string WalletKey { get; private set; }

        public WalletInfo WalletInfo { get; private set; }

        public string Username { get; private set; }
    }
}
