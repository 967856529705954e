using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using APICommon.Common;
using APICommon.FetchApplication;
using Core.MediaPlayer;
using log4net;

namespace Core
{
    /// <summary>
    /// One list of tracks (the playlist or the shortlist), loaded from the database: what it
    /// holds, playing it through the media player, and preloading its previews.
    /// </summary>
    public class TrackListManager
    {
        private static readonly ILog LogWriter = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ConfigurationHelper _configHelper;
        private readonly IMediaPlayer _mediaPlayer;
        private readonly TrackHistoryManager _trackHistoryManager;
        private readonly string _storagePath;
        private readonly TrackListType _trackListType;
        private readonly DatasourceManager _datasourceManager;
        private readonly DataAccessManager _dataAccessManager;
        private readonly string _preloadDirectory;
        private readonly List<DLL_Track> _tracks;
        private readonly TrackComparisonIndex _index = new TrackComparisonIndex();
        private int _playingIndex = -1;

        public event ApplicationLogic.ShowNotificationMessageEventHandler NotificationMessageEvent;

        public TrackListManager(ConfigurationHelper configHelper, IMediaPlayer mediaPlayer, TrackHistoryManager trackHistoryManager, string storagePath, TrackListType trackListType, DatasourceManager datasourceManager, DataAccessManager dataAccessManager, string preloadDirectory)
        {
            _configHelper = configHelper;
            _mediaPlayer = mediaPlayer;
            _trackHistoryManager = trackHistoryManager;
            _storagePath = storagePath;
            _trackListType = trackListType;
            _datasourceManager = datasourceManager;
            _dataAccessManager = dataAccessManager;
            _preloadDirectory = preloadDirectory;

            _tracks = _dataAccessManager.LoadTracksInList(trackListType);
            _index.AddTracksToIndex(_tracks);
        }

        /// <summary>
        /// The list itself, in the order the tracks were added.
        /// </summary>
        public List<DLL_Track> GetTrackList()
        {
            return _tracks;
        }

        public bool IsTrackInList(DLL_Track track)
        {
            return _index.TrackInIndex(track);
        }

        /// <summary>
        /// The list's track that is the same as this one (by comparison key), or null.
        /// </summary>
        public DLL_Track GetTrackListItemThatMatches(DLL_Track track)
        {
            return _index.GetTrackThatMatches(track);
        }

        /// <summary>
        /// Adds the track at the end of the list and stores it.
        /// </summary>
        public void AddTrack(DLL_Track track)
        {
            _dataAccessManager.AddTrackToList(track, _trackListType);
            _tracks.Add(track);
            _index.AddTrackToIndex(track);
        }

        /// <summary>
        /// The tracks with a preview that is not on disk yet.
        /// </summary>
        public List<DLL_Track> GetNonPreloadedTracks()
        {
            return _tracks.Where(track => !track.IsPreloaded() && !string.IsNullOrEmpty(track.GetPreviewURL())).ToList();
        }

        /// <summary>
        /// Downloads the track's preview into the preload folder and keeps the file on the track;
        /// false when it can't be fetched or is larger than its store allows.
        /// </summary>
        public bool PreloadTrack(DLL_Track track)
        {
            var url = PlayableUrl(track);
            if (url == null)
            {
                return false;
            }

            Directory.CreateDirectory(_preloadDirectory);
            var file = Path.Combine(_preloadDirectory, "preview-" + track.Id + Path.GetExtension(new Uri(url).AbsolutePath));
            try
            {
                ContentFetcher.DownloadFile(url, file);
            }
            catch (ContentFetchException ex)
            {
                LogWriter.Warn("Failed preloading [" + url + "] " + ex.Message);
                return false;
            }

            var maxBytes = _datasourceManager.GetMaxPreviewSizeFromPreviewURL(url);
            if (maxBytes > 0 && new FileInfo(file).Length > maxBytes)
            {
                LogWriter.Warn($"Preview [{url}] is larger than [{maxBytes}] bytes, not kept");
                File.Delete(file);
                return false;
            }

            track.PreloadedFile = file;
            return true;
        }

        /// <summary>
        /// The track's preview URL, resolved or given its session where it needs it; null when
        /// it has none.
        /// </summary>
        private string PlayableUrl(DLL_Track track)
        {
            if (string.IsNullOrEmpty(track.GetPreviewURL()))
            {
                return null;
            }
            if (DatasourceManager.UrlNeedsResolving(track.GetPreviewURL()) && !_datasourceManager.ResolveExtendedTrackData(track))
            {
                return null;
            }
            return DatasourceManager.UrlNeedsSession(track.GetPreviewURL()) ? DatasourceManager.GetSessionPreviewUrl(track.GetPreviewURL()) : track.GetPreviewURL();
        }

        public IMediaPlayer GetPlayer()
        {
            return _mediaPlayer;
        }

        public DLL_Track GetPlayingTrack()
        {
            return _playingIndex >= 0 && _playingIndex < _tracks.Count ? _tracks[_playingIndex] : null;
        }

        public void PlayPreviousTrack()
        {
            if (_playingIndex <= 0)
            {
                RaiseNotification("This is the first track");
                return;
            }
            _playingIndex--;
            Play(_tracks[_playingIndex], false);
        }

        /// <summary>
        /// Plays the track after the playing one (or the playing one again, to replay), passing
        /// over tracks by the playing track's artist or mixes of the same title when asked, and
        /// marks the track that played before as listened when asked. False when the track can't
        /// play; true at the end of the list. Fast listening is timed by the caller.
        /// </summary>
        public bool PlayNextTrack(bool fastListen, bool replay, bool skipTracksBySameArtist, bool skipMixesOfSameTrack, bool dontStream, bool markPrevious)
        {
            var previous = GetPlayingTrack();
            var next = replay ? Math.Max(_playingIndex, 0) : _playingIndex + 1;
            while (!replay && previous != null && next < _tracks.Count
                && (skipTracksBySameArtist && string.Equals(_tracks[next].Artist, previous.Artist, StringComparison.OrdinalIgnoreCase)
                    || skipMixesOfSameTrack && string.Equals(TrackComparisonManager.TransformTitleToAlternativeSearchTitle(_tracks[next].Title), TrackComparisonManager.TransformTitleToAlternativeSearchTitle(previous.Title), StringComparison.OrdinalIgnoreCase)))
            {
                next++;
            }

            if (markPrevious && !replay && previous != null && _trackHistoryManager != null)
            {
                _trackHistoryManager.AddTrackToHistory(previous);
            }
            if (next >= _tracks.Count)
            {
                RaiseNotification("End of the " + _trackListType.ToString().ToLower());
                return true;
            }

            _playingIndex = next;
            return Play(_tracks[next], dontStream);
        }

        private bool Play(DLL_Track track, bool dontStream)
        {
            if (track.IsPreloaded())
            {
                return _mediaPlayer.Play(track.PreloadedFile);
            }
            if (dontStream)
            {
                LogWriter.Info("Not streaming [" + track.Title + "], it is not preloaded");
                return false;
            }
            var url = PlayableUrl(track);
            return url != null && _mediaPlayer.Play(url);
        }

        private void RaiseNotification(string message)
        {
            if (NotificationMessageEvent != null)
                NotificationMessageEvent(NotificationMessage.General, message);
        }
    }
}
