/*
 * Plays a request either locally in a full-screen MediaElement or, on a Master, by sending it to
 * the bound terminal. Two sets of state live side by side: local playback (_player, _request,
 * _fromRemote and the progress timer) and an outgoing screencast (the CurrentScreencasted
 * properties and _remote). UpdateScreenCast must be called to subscribe to the bound terminal's
 * messages. An incoming "screencast" starts local playback marked as remote. While that mark is
 * set, playback events are reported back on "mediaplayer" and control messages from the other side
 * are obeyed. End tears down local playback and EndScreencast clears the outgoing side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PanaceaLib;
using PanaceaLib.Components;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Media;
using PanaceaLib.Multilinguality;

namespace Panacea.MediaPlayer
{
    /// <summary>
    /// Plays requests full screen. On a Master the request goes to the Slave (channel "screencast") and
    /// a RemoteControl drives it; the side playing a screencast answers and reports on "mediaplayer".
    /// </summary>
    public class MediaPlayerContainer : IMediaPlayerContainer
    {
        private readonly Window _window;
        /// <summary>
        /// Runs only while a local player is playing and reports progress once a second.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private MediaElement _player;
        private MediaRequest _request;
        private bool _fromRemote;
        private RemoteControl _remote;

        public MediaPlayerContainer(Window window)
        {
            _window = window;
            _timer.Tick += (s, e) =>
            {
                // Media without a known duration, such as a live stream, reports no position.
                if (_player == null || !_player.NaturalDuration.HasTimeSpan) return;
                var duration = _player.NaturalDuration.TimeSpan.TotalSeconds;
                // The position is sent as a fraction of the duration: 30 s into a 120 s file sends
                // 0.25 with duration 120.
                Report("position", (float)(_player.Position.TotalSeconds / duration), (float)duration);
            };
        }

        public bool IsPlaying
        {
            // True while either a local player or an outgoing screencast is active.
            get { return _player != null || CurrentScreencastedRequest != null; }
        }

        public IMediaChannel CurrentScreencastedChannel { get; private set; }
        public MediaRequest CurrentScreencastedRequest { get; private set; }

        public void Play(MediaRequest request)
        {
            var bound = Host.BoundTerminal;
            // With no pairing, or on a Slave, the request plays on this terminal as a local,
            // non-remote playback.
            if (bound == null || bound.Relation != TerminalRelation.Master)
            {
                PlayLocal(request, false);
                return;
            }
            // The Master has no screen for media: its bedside terminal plays.
            if (!bound.Send("screencast", new Channel { Name = request.Channel.Name, Url = request.Channel.Url }))
            {
                Host.ThemeManager.Toast(new Translator("core").Translate("Please use your bedside terminal to access this feature"), 5000);
                return;
            }
            _remote?.Close();
            CurrentScreencastedRequest = request;
            CurrentScreencastedChannel = request.Channel;
            var remote = _remote = new RemoteControl();
            remote.Closed += (s, e) =>
            {
                // A remote that is no longer _remote is ignored, so a replaced remote that closes
                // late cannot end the newer screencast.
                if (s != _remote) return;
                _remote = null;
                Host.ThemeManager.HidePopup((FrameworkElement)s);
                EndScreencast();
            };
            remote.ReturnLocalrequested += (s, e) =>
            {
                // the remote sends the paired terminal its stop itself
                var local = CurrentScreencastedRequest;
                EndScreencast();
                PlayLocal(local, false);
            };
            // the popup's own close button closes the remote too
            Host.ThemeManager.ShowPopup(remote).Closed += (s, e) => remote.Close();
        }

        public void Stop()
        {
            if (CurrentScreencastedRequest != null)
            {
                // The other side is told to stop before the local state is cleared. End then also
                // stops any local player, and does nothing if there is none.
                Host.BoundTerminal.Send("mediaplayer", new MediaPlayerMessage { Action = "stop" });
                EndScreencast();
            }
            End(_player, "stopped");
        }

        public void UpdateScreenCast()
        {
            var bound = Host.BoundTerminal;
            // Incoming messages are queued on the window's dispatcher, where the MediaElement,
            // pages and popups are touched.
            bound.On<MediaPlayerMessage>("mediaplayer", m => _window.Dispatcher.BeginInvoke(new Action(() => OnMessage(m))));
            bound.On<Channel>("screencast", c => _window.Dispatcher.BeginInvoke(new Action(() => PlayLocal(new MediaRequest { Channel = c }, true))));
            // A disconnect clears only the outgoing screencast; local playback keeps going.
            bound.Disconnected += (s, e) => _window.Dispatcher.BeginInvoke(new Action(EndScreencast));
        }

        public void Next(IMediaRequestCreator creator)
        {
            // Steps from the screencast request if there is one, else from the last local one. The
            // result goes through Play, so the same Master routing applies.
            var request = creator.Next(CurrentScreencastedRequest ?? _request);
            if (request != null) Play(request);
        }

        public void Previous(IMediaRequestCreator creator)
        {
            var request = creator.Previous(CurrentScreencastedRequest ?? _request);
            if (request != null) Play(request);
        }

        #region private

        private void PlayLocal(MediaRequest request, bool fromRemote)
        {
            // The last request is kept after playback ends so that Next and Previous can step from
            // it.
            _request = request;
            _fromRemote = fromRemote;
            // One player is reused: a new request while playing changes only the Source, and the
            // same page stays.
            if (_player == null)
            {
                var player = new MediaElement { LoadedBehavior = MediaState.Manual };
                player.MediaOpened += (s, e) =>
                {
                    Report("started");
                    // Reports 1 when the duration is known and 0 otherwise, such as for a live
                    // stream.
                    Report("seekable", player.NaturalDuration.HasTimeSpan ? 1 : 0);
                    // Volume is reported as a percentage: a Volume of 0.5 is sent as 50.
                    Report("volume", volume: (float)(player.Volume * 100));
                };
                player.MediaEnded += (s, e) => End(player, "ended");
                player.MediaFailed += (s, e) =>
                {
                    End(player, "stopped");
                    Host.ThemeManager.ShowPopup(new ErrorPopup(), null, PopupType.Error);
                };
                // Leaving the page (home, back, another page) stops the playback.
                player.Unloaded += (s, e) => End(player, "stopped");
                var page = new FullscreenMediaContainer();
                page.mainGrid.Background = Brushes.Black;
                page.mainGrid.Children.Add(player);
                page.MouseDown += (s, e) => Stop();
                _player = player;
                Host.ShowPage(page);
            }
            _player.Source = new Uri(request.Channel.Url);
            _player.Play();
            _timer.Start();
        }

        // The empty FullscreenMediaContainer goes back by itself.
        private void End(MediaElement player, string action)
        {
            // The identity check makes End run once per player. Removing the player, or
            // MediaEnded, triggers Unloaded, and that later call finds _player already cleared or
            // replaced.
            if (player == null || player != _player) return;
            _player = null;
            _timer.Stop();
            player.Close();
            (player.Parent as Panel)?.Children.Remove(player);
            Report(action);
        }

        private void EndScreencast()
        {
            CurrentScreencastedRequest = null;
            CurrentScreencastedChannel = null;
            _remote?.Close();
        }

        private void OnMessage(MediaPlayerMessage message)
        {
            // "stopped" and "ended" come from the side playing our screencast and are handled
            // whatever _fromRemote is. All other actions apply only to a local player started by
            // the remote.
            if (message.Action == "stopped" || message.Action == "ended")
            {
                EndScreencast();
                return;
            }
            if (_player == null || !_fromRemote) return;
            switch (message.Action)
            {
                case "play":
                    _player.Play();
                    Report("playing");
                    break;
                case "pause":
                    _player.Pause();
                    Report("paused");
                    break;
                case "stop":
                    End(_player, "stopped");
                    break;
                case "position":
                    if (_player.NaturalDuration.HasTimeSpan)
                        _player.Position = TimeSpan.FromSeconds(message.Position * _player.NaturalDuration.TimeSpan.TotalSeconds);
                    break;
                case "volume":
                    // The volume arrives as a percentage: 50 sets a Volume of 0.5.
                    _player.Volume = message.Volume / 100;
                    break;
            }
        }

        private void Report(string action, float position = 0, float duration = 0, float volume = 0)
        {
            // Playback started on this terminal reports nothing; only playback received through
            // "screencast" reports back.
            if (_fromRemote)
                Host.BoundTerminal?.Send("mediaplayer", new MediaPlayerMessage { Action = action, Position = position, Duration = duration, Volume = volume });
        }

        /// <summary>
        /// The minimal channel sent on "screencast" and received from it.
        /// </summary>
        internal class Channel : IMediaChannel
        {
            public string Name { get; set; }
            public string Url { get; set; }
        }

        #endregion
    }
}
