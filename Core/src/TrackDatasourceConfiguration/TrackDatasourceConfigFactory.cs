/*
 * Turns the stored datasource configurations into the list of stores the application uses.
 * Initialise has to run first, because it sets the data access manager that CreateDatasourceList
 * reads. CreateDatasourceList puts the iTunes datasource first, then adds one datasource for each
 * configuration that passes the version check and names a known type. It logs each configuration
 * it skips.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using APICommon.Common;
using APICommon.TrackDatasourceConfig;
using log4net;

namespace Core.TrackDatasourceConfiguration
{
    /// <summary>
    /// Builds the stores: iTunes, and one datasource of the named class for each stored
    /// configuration that this code version may use.
    /// </summary>
    public static class TrackDatasourceConfigFactory
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by every call, and CreateDatasourceList reads it without a null check, so
        /// Initialise has to be called before it.
        /// </summary>
        private static DataAccessManager _dataAccessManager;

        public static void Initialise(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        public static List<TrackDatasource> CreateDatasourceList(DLL_Settings settings, string codeVersion)
        {
            var datasources = new List<TrackDatasource> { new TrackDatasourceiTunes() };
            foreach (var configuration in _dataAccessManager.LoadDatasourceConfigurations())
            {
                // A configuration with no MinCodeVersion always passes. Versions compare part by
                // part: code 2.10 against a minimum of 2.9 passes because 10 > 9, which a text
                // compare would get wrong. A codeVersion that Version cannot parse throws.
                if (!string.IsNullOrEmpty(configuration.MinCodeVersion) && new Version(codeVersion) < new Version(configuration.MinCodeVersion))
                {
                    LogWriter.Info($"Configuration [{configuration.Name}] needs version [{configuration.MinCodeVersion}], skipped");
                    continue;
                }

                var datasource = CreateDatasource(configuration);
                if (datasource == null)
                {
                    LogWriter.Warn($"Configuration [{configuration.Name}] names unknown datasource type [{configuration.DatasourceType}], skipped");
                    continue;
                }
                datasources.Add(datasource);
            }
            return datasources;
        }

        private static TrackDatasource CreateDatasource(TrackDatasourceConfig configuration)
        {
            // The match is exact and case-sensitive. A null or unknown type falls to default and
            // gives null, which CreateDatasourceList logs and skips.
            switch (configuration.DatasourceType)
            {
                case "Html":
                    return new TrackDatasourceHtml(configuration);
                case "HtmlFromAlbums":
                    return new TrackDatasourceHtmlFromAlbums(configuration);
                case "HtmlFromJsonBlob":
                    return new TrackDatasourceHtmlFromJsonBlob(configuration);
                case "Beatport":
                    return new TrackDatasourceBeatport(configuration);
                case "BeatportStems":
                    return new TrackDatasourceBeatportStems(configuration);
                case "WhatPeoplePlay":
                    return new TrackDatasourceWhatPeoplePlay(configuration);
                case "WhatPeoplePlayStems":
                    return new TrackDatasourceWhatPeoplePlayStems(configuration);
                default:
                    return null;
            }
        }
    }
}
