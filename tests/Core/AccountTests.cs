/*
 * Tests of the account features of the app, each run inside a RunningApp that is disposed at the
 * end: the Facebook login redirect, the account's devices, managed wallet credentials, sending the
 * shortlist to Spotify, and running fixes by their code. Several tests seed storage or store
 * configurations before the app starts. Outcomes are read from the app's notifications, its return
 * values or its events. The devices test also calls the server directly through ApiUtils.Call to
 * sign in a second device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APICommon.Common;
using Core;
using Xunit;

namespace Tests.Core
{
    public class AccountTests
    {
        [Fact]
        public void FacebookRedirectsAreCheckedAndAGoodOneIsLoggedInUntilTheGraphApiFails()
        {
            using (var program = new RunningApp(null))
            {
                var facebook = program.App.GetFacebookManager();
                // Takes the state value out of the login URL and expects exactly one state= part,
                // because Single throws otherwise. The last redirect echoes this value back.
                var state = facebook.GetLoginUrl().Split('&').Single(part => part.StartsWith("state=")).Substring("state=".Length);

                // A denied login returns false and adds no notification.
                Assert.False(program.App.HandleFacebookLoginRedirect(FacebookManager.RedirectUrl + "?error=access_denied&error_reason=user_denied"));
                Assert.Empty(program.Notifications);

                // A redirect with a state that does not match is rejected with a notification. Its
                // token never reaches the logout URL, which shows that the token was not kept.
                Assert.False(program.App.HandleFacebookLoginRedirect(FacebookManager.RedirectUrl + "#access_token=token1&expires_in=3600&state=wrong"));
                Assert.Equal("Facebook: The Facebook login failed.", program.Notifications.Last());
                Assert.DoesNotContain("token1", facebook.GetLogoutUrl());

                // With the matching state the call still returns false and adds a second
                // notification, yet the logout URL ends with token2. The token is kept even though
                // the connection is not made.
                Assert.False(program.App.HandleFacebookLoginRedirect(FacebookManager.RedirectUrl + "#access_token=token2&expires_in=3600&state=" + state));
                Assert.Equal(2, program.Notifications.Count);
                Assert.EndsWith("access_token=token2", facebook.GetLogoutUrl());
                Assert.False(facebook.IsConnected());
            }
        }

        [Fact]
        public void TheAccountsDevicesComeNewestFirstAndOneCanBeRemoved()
        {
            using (var program = new RunningApp(null, storage => storage.SaveFacebookState(new FacebookState("token", DateTime.Now.AddHours(1), "fb-1", "Anna"))))
            {
                // The stub server's login always answers false for premium and for extended
                // permissions.
                Assert.False(program.App.IsPremium);
                Assert.False(program.App.HasExtendedPermissions());
                // The stub server maps Provider Facebook and ThirdPartyId fb-1 to profile
                // facebook-fb-1 and stamps other-device with the current time. The listing below
                // holds both devices, so the app's own instance is on that same profile.
                // other-device signed in later, so newest first puts it ahead.
                ApiUtils.Call<object>("login", new { Provider = "Facebook", ThirdPartyId = "fb-1", ApplicationInstanceId = "other-device" });
                var listed = new List<string>();
                // Devices arrive only through the ended event, so the handler keeps the latest
                // list for the assertions.
                program.App.GetAccountDevicesEndedEvent += (code, devices) => listed = devices.Select(device => device.ApplicationInstanceId).ToList();

                program.App.GetAccountDevices();
                Assert.Equal(new[] { "other-device", ApplicationLogic.ApplicationInstanceId }, listed);

                // The stub server reports Removed true only when the profile held that instance.
                Assert.True(program.App.RemoveDeviceFromAccount("other-device"));
                program.App.GetAccountDevices();
                Assert.Equal(new[] { ApplicationLogic.ApplicationInstanceId }, listed);
            }
        }

        [Fact]
        public void ManagedCredentialsAreKeptShownAndRemoved()
        {
            // The WalletKey ties the credentials below to this store, and that is where
            // WalletInfo.StoreName comes from.
            var store = StoreConfigurations.Store("Wallet Store", "Html");
            store.WalletKey = "wallet-1";
            using (var program = new RunningApp(null, store))
            {
                // A key that no store has gives null.
                Assert.Null(program.App.GetManagedCredentialsData("unknown"));
                program.App.UpdateManagedCredentials("wallet-1", "anna", "secret");
                var kept = program.App.GetManagedCredentialsData("wallet-1");
                Assert.Equal("anna", kept.Username);
                Assert.Equal("Wallet Store", kept.WalletInfo.StoreName);

                program.App.RemoveManagedCredentials("wallet-1");
                // After removal the wallet key still gives an entry, but its user name is empty
                // rather than null.
                Assert.Equal("", program.App.GetManagedCredentialsData("wallet-1").Username);
            }
        }

        [Fact]
        public void ShortlistTracksFoundOnSpotifyAreAddedOnce()
        {
            var pages = new TempFolder();
            var store = StoreConfigurations.Store("Pages", "Html");
            // The store's search page is a local file that holds two track rows.
            store.BaseSearchURL = "file://" + pages.Path + "/search.html";
            File.WriteAllText(pages.File("search.html"), StoreConfigurations.TrackRow("Anna Ray", "Night Drive", DateTime.Today.ToString("yyyy-MM-dd")) + StoreConfigurations.TrackRow("Nobody", "Unknown", DateTime.Today.ToString("yyyy-MM-dd")));
            // Only Night Drive by Anna Ray is in the stub server's catalogue, so its Spotify
            // search finds that track and gives a null id for Unknown by Nobody. The saved Spotify
            // token supplies the access_token that every stub Spotify call needs.
            using (pages)
            using (var program = new RunningApp(data => File.WriteAllText(data.File("catalogue.json"), "[{\"Title\":\"Night Drive\",\"Artist\":\"Anna Ray\",\"Genres\":[\"House\"]}]"),
                storage => storage.SaveSpotifyAccessToken("spotify-token"), store))
            {
                // Loads the search page's tracks into the playlist list, then puts each one on the
                // shortlist.
                program.RunJob(() => program.App.GetMoreByArtist("any"));
                foreach (var track in program.App.GetTrackList(TrackListType.Playlist).ToList())
                {
                    program.App.AddTrackToShortlist(track);
                }

                program.RunJob(() => program.App.PreviewShortlistInSpotify());
                Assert.Equal("1 shortlist tracks added to Spotify", program.Notifications.Last());

                // A second preview adds nothing. The found track already counts as being on
                // Spotify, and the other track still can't be found.
                program.RunJob(() => program.App.PreviewShortlistInSpotify());
                Assert.Equal("All shortlist tracks on Spotify, 1 can't be found", program.Notifications.Last());
            }
        }

        [Fact]
        public void AFixIsRunByItsCodeAndAnUnknownCodeFails()
        {
            using (var program = new RunningApp(null))
            {
                var outcomes = new List<string>();
                program.App.FixActionEvent += (code, message) => outcomes.Add(code + " " + message);
                // Seeds one fetch time so the clear-fetch-times fix has something to empty.
                program.App.GetDatasourceManager().SetLastFetchTimes(new SerializableDictionary<string, DateTime> { { "key", DateTime.Now } });

                program.RunJob(() => program.App.ApplyFix("clear-fetch-times"));
                program.RunJob(() => program.App.ApplyFix("no-such-fix"));

                // The event gives each fix's outcome as its code and a message, one entry per fix,
                // in the order the fixes ran.
                Assert.Equal(new[] { "Succeeded Fix [clear-fetch-times] applied", "Failed Unknown fix [no-such-fix]" }, outcomes);
                Assert.Empty(program.App.GetDatasourceManager().GetLastFetchTimes());
            }
        }
    }
}
