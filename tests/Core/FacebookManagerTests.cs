/*
 * Checks that FacebookManager loads a saved FacebookState from the database and writes it back. A
 * share 29 days old stays "recent" across this round trip, while one 31 days old is reset.
 */
using System;
using Core;
using Xunit;

namespace Tests.Core
{
    public class FacebookManagerTests
    {
        [Fact]
        public void SavedStateIsReadBackAndAShareOlderThanThirtyDaysIsReset()
        {
            using (var folder = new TempFolder())
            {
                var storage = new DataAccessManager(folder.File("db.s3db"));
                // The token expires an hour from now, so this state counts as logged in.
                var state = new FacebookState("token", DateTime.Now.AddHours(1), "profile", "Anna");
                state.SetApplicationShared();
                // Backdating the share to 29 days keeps it inside the window that SaveState
                // preserves.
                state.ApplicationSharedDateTime = DateTime.Now.AddDays(-29);
                storage.SaveFacebookState(state);

                var manager = new FacebookManager(new DataAccessManager(folder.File("db.s3db")), folder.Path);
                Assert.True(manager.IsLoggedIn());
                Assert.Equal("Anna", manager.GetUsersName());
                manager.SaveState();
                // The test reads the result through the first storage object, which shares the
                // database file with the manager.
                Assert.True(storage.LoadFacebookState().ApplicationSharedRecently());

                // At 31 days the share lies outside the window, and a fresh manager's SaveState
                // clears it.
                state.ApplicationSharedDateTime = DateTime.Now.AddDays(-31);
                storage.SaveFacebookState(state);
                new FacebookManager(new DataAccessManager(folder.File("db.s3db")), folder.Path).SaveState();
                Assert.False(storage.LoadFacebookState().ApplicationSharedRecently());
            }
        }
    }
}
