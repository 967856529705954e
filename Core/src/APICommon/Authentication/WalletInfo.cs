namespace APICommon.Authentication
{
    /// <summary>
    /// Describes a store whose login the app can keep (a wallet).
    /// </summary>
    public class WalletInfo
    {
        public string StoreName { get; set; }
    }
}
