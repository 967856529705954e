namespace Core.ThirdPartyAPI
{
    public interface IThirdPartyAPILoginManager
    {
        bool IsConnected { get; }
    }
}
