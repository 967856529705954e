/*
 * Keeps the configuration helper and the environment settings it is constructed with in two
 * read-only fields.
 */
namespace Core
{
    public class UpdateManager
    {
        private readonly ConfigurationHelper _configHelper;
        private readonly IEnvironmentSettings _envSettings;

        public UpdateManager(ConfigurationHelper configHelper, IEnvironmentSettings envSettings)
        {
            _configHelper = configHelper;
            _envSettings = envSettings;
        }
    }
}
