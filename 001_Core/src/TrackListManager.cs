using System;
using System.Collections.Generic;
using APICommon.Common;
using Core.MediaPlayer;

namespace Core
{
    /// <summary>
    /// One list of tracks (the playlist or the shortlist): what it holds, playing it through the
    /// media player, and preloading its previews.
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
        }

        public List<DLL_Track> GetTrackList()
        {
            throw new NotImplementedException();
        }

        public bool IsTrackInList(DLL_Track track)
        {
            throw new NotImplementedException();
        }

        public DLL_Track GetTrackListItemThatMatches(DLL_Track track)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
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
