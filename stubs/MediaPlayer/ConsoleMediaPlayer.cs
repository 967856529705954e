// Stand-in for the media player (a device): it prints what it is given to play and raises the
// player's events as a real player would.
using System;
using Core;
using Core.MediaPlayer;

namespace App
{
    public class ConsoleMediaPlayer : IMediaPlayer
    {
        public event EmptyEventHandler BufferingStartedEvent;

        public event EmptyEventHandler BufferingFinishedEvent;
    }
}
