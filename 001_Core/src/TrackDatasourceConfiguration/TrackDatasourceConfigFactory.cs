using System;
using System.Collections.Generic;
using APICommon.Common;

namespace Core.TrackDatasourceConfiguration
{
    /// <summary>
    /// Builds the stores from their configurations.
    /// </summary>
    public static class TrackDatasourceConfigFactory
    {
        private static DataAccessManager _dataAccessManager;

        public static void Initialise(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        public static List<TrackDatasource> CreateDatasourceList(DLL_Settings settings, string codeVersion)
        {
            throw new NotImplementedException();
        }
    }
}
