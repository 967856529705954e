// Stand-in for the media player (a device): it "plays" a file or URL by printing it, after
// checking that it can be opened as a player would, raises buffering started and finished for
// streams, and ends playback after the play time it was given, so that continuous play moves on.
using System;
using System.IO;
using System.Net;
using System.Threading;
using Core;
using Core.MediaPlayer;

namespace App
{
    public class ConsoleMediaPlayer : IMediaPlayer
    {
        private readonly TimeSpan _playTime;
        private Timer _endTimer;

        public ConsoleMediaPlayer(TimeSpan playTime)
        {
            _playTime = playTime;
        }

        public event EmptyEventHandler BufferingStartedEvent;

        public event EmptyEventHandler BufferingFinishedEvent;

        public event EmptyEventHandler PlaybackEndedEvent;

        public bool Play(string fileOrUrl)
        {
            _endTimer?.Dispose();
            Uri uri;
            var isStream = Uri.TryCreate(fileOrUrl, UriKind.Absolute, out uri) && !uri.IsFile;
            if (isStream)
            {
                BufferingStartedEvent?.Invoke();
            }

            if (!CanOpen(fileOrUrl, isStream))
            {
                Console.WriteLine("Player: cannot play " + fileOrUrl);
                return false;
            }
            if (isStream)
            {
                BufferingFinishedEvent?.Invoke();
            }

            Console.WriteLine("Player: playing " + fileOrUrl);
            _endTimer = new Timer(state =>
            {
                Console.WriteLine("Player: finished " + fileOrUrl);
                PlaybackEndedEvent?.Invoke();
            }, null, _playTime, Timeout.InfiniteTimeSpan);
            return true;
        }

        private static bool CanOpen(string fileOrUrl, bool isStream)
        {
            if (!isStream)
            {
                return File.Exists(fileOrUrl.StartsWith("file://") ? new Uri(fileOrUrl).LocalPath : fileOrUrl);
            }
            try
            {
                using (var response = WebRequest.Create(fileOrUrl).GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    return stream.ReadByte() >= 0;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
