namespace Core.TrackhunterAPI
{
    /// <summary>
    /// The application profile that the app's server hands out: the version of its store
    /// configurations.
    /// </summary>
    public class ApplicationProfile
    {
        public long ConfigurationsVersion { get; set; }
    }
}
