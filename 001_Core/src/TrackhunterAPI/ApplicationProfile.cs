namespace Core.TrackhunterAPI
{
    /// <summary>
    /// The application profile that the app's server hands out.
    /// </summary>
    public class ApplicationProfile
    {
    }
}
