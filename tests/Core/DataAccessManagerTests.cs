/*
 * Shows that a file that is not SQLite makes loading throw a Corrupt error, and that
 * ResetToNewDatabase replaces it with a working database.
 */
using System.IO;
using Core;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests.Core
{
    public class DataAccessManagerTests
    {
        [Fact]
        public void AFileThatIsNoDatabaseIsReportedCorruptAndResetRecovers()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("db.s3db"), "this is not a database");
                var storage = new DataAccessManager(folder.File("db.s3db"));

                var error = Assert.Throws<SqliteException>(() => storage.LoadApplicationSettings());
                Assert.Equal(SQLiteErrorCode.Corrupt, error.ErrorCode);

                storage.ResetToNewDatabase();
                var settings = storage.LoadApplicationSettings();
                settings.iFastPreviewSeconds = 12;
                storage.SaveApplicationSettings(settings);
                // A fresh DataAccessManager on the same path reads back 12, so the value was
                // written to the file.
                Assert.Equal(12, new DataAccessManager(folder.File("db.s3db")).LoadApplicationSettings().iFastPreviewSeconds);
            }
        }
    }
}
