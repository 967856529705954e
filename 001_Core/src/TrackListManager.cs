using System;
using System.Collections.Generic;
using APICommon.Common;
using Core.MediaPlayer;

namespace Core
{
    /// <summary>
    /// One list of tracks (the playlist or the shortlist), loaded from the database: what it
    /// holds, playing it through the media player, and preloading its previews.
    /// </summary>
    public class TrackListManager
    {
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

        public List<DLL_Track> GetNonPreloadedTracks()
        {
            throw new NotImplementedException();
        }

        public bool PreloadTrack(DLL_Track track)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        public bool PlayNextTrack(bool fastListen, bool replay, bool skipTracksBySameArtist, bool skipMixesOfSameTrack, bool dontStream, bool markPrevious)
        {
            throw new NotImplementedException();
        }
    }
}
