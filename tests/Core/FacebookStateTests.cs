/*
 * Exercises FacebookState on its own. Login depends on token expiry, clearing the state drops all
 * of it, and the "shared recently" flag is tied to the profile id that was current when sharing
 * happened.
 */
using System;
using Core;
using Xunit;

namespace Tests.Core
{
    public class FacebookStateTests
    {
        [Fact]
        public void LoginStateFollowsTokenExpiryAndClearing()
        {
            var valid = new FacebookState("token", DateTime.Now.AddHours(1), "profile", "name");
            Assert.True(valid.IsLoggedIn());
            Assert.True(valid.IsConnected());
            Assert.False(valid.HasExpiredToken());

            // An expired token still counts as connected, but not as logged in.
            var expired = new FacebookState("token", DateTime.Now.AddHours(-1), "profile", "name");
            Assert.False(expired.IsLoggedIn());
            Assert.True(expired.IsConnected());
            Assert.True(expired.HasExpiredToken());

            // After clearing, the state is neither logged in, nor connected, nor expired.
            valid.ClearLoggedInState();
            Assert.False(valid.IsLoggedIn());
            Assert.False(valid.IsConnected());
            Assert.False(valid.HasExpiredToken());
        }

        [Fact]
        public void ApplicationSharedRecentlyIsTiedToTheProfileThatShared()
        {
            var state = new FacebookState("token", DateTime.Now.AddHours(1), "profile", "name");
            Assert.False(state.ApplicationSharedRecently());

            state.SetApplicationShared();
            Assert.True(state.ApplicationSharedRecently());

            // Switching to a different profile makes the earlier share no longer count.
            state.SetProfileId("another profile");
            Assert.False(state.ApplicationSharedRecently());
        }
    }
}
