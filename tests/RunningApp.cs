using System;
using System.Collections.Generic;
using System.Threading;
using APICommon.TrackDatasourceConfig;
using App;
using Core;

namespace Tests
{
    /// <summary>
    /// The program as the start builds it: ApplicationLogic on a temp data folder, against a
    /// stub server over another temp folder, with the given store configurations already kept.
    /// The notifications it raises are collected.
    /// </summary>
    internal sealed class RunningApp : IDisposable
    {
        private static RunningApp _previous;
        private readonly StubServer.Server _server;

        public RunningApp(Action<TempFolder> writeServerData, params TrackDatasourceConfig[] stores)
            : this(writeServerData, null, stores)
        {
        }

        /// <summary>
        /// The database may be seeded before the program starts, as an earlier run would leave it.
        /// </summary>
        public RunningApp(Action<TempFolder> writeServerData, Action<DataAccessManager> seedDatabase, params TrackDatasourceConfig[] stores)
            : this(writeServerData, seedDatabase, 3600, stores)
        {
        }

        public RunningApp(Action<TempFolder> writeServerData, Action<DataAccessManager> seedDatabase, int autoSyncPollIntervalSeconds, params TrackDatasourceConfig[] stores)
        {
            writeServerData?.Invoke(ServerData);
            _server = StubServer.Server.Start(TestEnvironment.FreePort(), ServerData.Path);
            ApiUtils.ServerUrl = _server.Url;
            global::Core.ThirdPartyAPI.SpotifyAPIManager.ApiUrl = _server.Url + "spotify/";
            var storage = new DataAccessManager(AppData.File("trackhunter.s3db"));
            storage.SaveDatasourceConfigurations(new List<TrackDatasourceConfig>(stores), 0);
            seedDatabase?.Invoke(storage);
            Environment = new TestEnvironment(AppData.Path) { AutoSyncPollIntervalSeconds = autoSyncPollIntervalSeconds };
            App = new ApplicationLogic((status, initialised) => { }, Environment, new ConsoleMediaPlayer(TimeSpan.FromHours(1)), null);
            App.ShowNotificationMessageEvent += (title, message) => Notifications.Add(message);
            App.ShowMessageEvent += (title, message, type, buttons) => Notifications.Add(title + ": " + message);

            // The core's static parts (sync, jobs) keep a program's database until the next
            // program replaces them, so a program's data folder goes when the next one has started.
            _previous?.AppData.Dispose();
            _previous = this;
        }

        public TempFolder ServerData { get; } = new TempFolder();

        public TempFolder AppData { get; } = new TempFolder();

        public ApplicationLogic App { get; }

        public TestEnvironment Environment { get; }

        public List<string> Notifications { get; } = new List<string>();

        /// <summary>
        /// Starts a background job and waits until it has finished; one still running after a
        /// minute fails the test.
        /// </summary>
        public void RunJob(Action start)
        {
            start();
            var deadline = DateTime.Now.AddMinutes(1);
            while (BackgroundJobManager.IsProcessing(false))
            {
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("The job did not end");
                }
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            _server.Dispose();
            ServerData.Dispose();
        }
    }
}
