namespace Core.ThirdPartyAPI
{
    /// <summary>
    /// A third-party account that the app's server accepts for sign-in.
    /// </summary>
    public interface IThirdPartyAPILoginManager
    {
        bool IsConnected { get; }

        string ApiName { get; }

        string Id { get; }

        string Email { get; }

        string DisplayName { get; }
    }
}
