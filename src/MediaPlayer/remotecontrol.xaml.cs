/*
 * Remote control page for media playing through the bound terminal. The constructor subscribes one
 * handler to "mediaplayer" messages, which mirrors the remote state: play/pause button visibility,
 * elapsed and total time, position slider, volume and whether seeking is offered. The buttons and
 * sliders send commands back on the same channel. Dragging flags keep incoming position and volume
 * updates from moving a slider the user is holding. Close, also triggered by "stopped" or "ended"
 * messages, unsubscribes the handler, raises Closed and asks the theme manager to refrain from
 * showing the page.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PanaceaLib;
using PanaceaLib.Components;
using PanaceaLib.Controls;

namespace Panacea.MediaPlayer
{
    /// <summary>
    /// Interaction logic for RemoteControl.xaml
    /// </summary>
    public partial class RemoteControl : PanaceaPage
    {
        private TimeSpan _duration;
        /// <summary>
        /// Held in a field so that closing can pass Off the same delegate instance that was
        /// registered with On.
        /// </summary>
        Action<MediaPlayerMessage> _action;

        public event EventHandler Closed;

        public void Close()
        {
            OnClosed();
            Host.ThemeManager.Refrain(this);
        }

        private void OnClosed()
        {
            Host.BoundTerminal.Off<MediaPlayerMessage>("mediaplayer",_action);
            if (Closed != null)
                Closed(this, null);
        }

        /// <summary>
        /// True while the position thumb is dragged; position messages are skipped meanwhile so
        /// they don't overwrite the user's choice.
        /// </summary>
        private bool isDragging;
        private bool _volumeDragging;
        CultureInfo _culture = new CultureInfo("en-US");

        public RemoteControl()
        {
            InitializeComponent();
            _action = new Action<MediaPlayerMessage>(msg =>
                {
                    switch (msg.Action)
                    {
                        case "started":
                        case "playing":
                            play.Visibility = Visibility.Hidden;
                            pause.Visibility = Visibility.Visible;
                            IsEnabled = true;
                            break;
                        case "paused":
                            pause.Visibility = Visibility.Hidden;
                            play.Visibility = Visibility.Visible;
                            break;
                        case "stopped":
                        case "ended":
                            Close();
                            break;
                        case "position":
                            {
                                if (isDragging) break;
                                var pos = msg.Position;
                                var dur = msg.Duration;
                                // Position arrives as a fraction of the duration in seconds. For
                                // example, 0.25 with a duration of 200 shows 00:00:50 elapsed and
                                // sets the 0–100 slider to 25.
                                Position = pos;
                                _duration = TimeSpan.FromSeconds(dur);
                                currentTime.Text =
                                    new TimeSpan(0, 0, 0, (int) (pos*dur)).ToString("hh\\:mm\\:ss");
                                totalTime.Text = new TimeSpan(0, 0, 0, (int) (dur)).ToString("hh\\:mm\\:ss");
                                slider.Value = 100*pos;
                            }
                            break;
                        case "volume":
                            if (_volumeDragging) break;
                            volSlider.Value = msg.Volume;
                            break;
                        case "seekable":
                            // The seekable message reuses Position as a flag: zero hides the whole
                            // slider area, and any other value shows it.
                            sliderHolder.Visibility = msg.Position == 0 ? Visibility.Collapsed : Visibility.Visible;
                            break;
                    }
                });
            Host.BoundTerminal.On<MediaPlayerMessage>("mediaplayer",_action);
        }

        public void Send(MediaPlayerMessage message)
        {
            Host.BoundTerminal.Send("mediaplayer",message);
        }

        private void Pause_OnClick(object sender, RoutedEventArgs e)
        {
            // Both buttons share this handler, and the sender picks the command. Their visibility
            // swaps only when the player reports playing or paused.
            Send(new MediaPlayerMessage {Action = sender == play ? "play" : "pause"});
        }

        private void Stop_OnClick(object sender, RoutedEventArgs e)
        {
            Send(new MediaPlayerMessage {Action = "stop"});
            Host.ThemeManager.Refrain(this);
        }

        private void Slider_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Turns the 0–100 slider value back into a fraction, so 40 is sent as 0.4.
            Send(new MediaPlayerMessage {Action = "position", Position = (float) (slider.Value/100.0)});
            isDragging = false;
        }

        private void Slider_OnDragStarted(object sender, DragStartedEventArgs e)
        {
            isDragging = true;
        }

        private void Thumb_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _volumeDragging = false;
        }

        private void Thumb_OnDragStarted(object sender, DragStartedEventArgs e)
        {
            _volumeDragging = true;
        }

        /// <summary>
        /// WPF raises this for programmatic changes too, so a volume set by an incoming message is
        /// also sent back as a volume command.
        /// </summary>
        private void VolSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Send(new MediaPlayerMessage {Action = "volume", Volume = (float) volSlider.Value});
        }

        private void Slider_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Previews the time under the thumb from the duration of the last position message:
            // slider 50 with a 120-second duration shows 00:01:00.
            currentTime.Text =
                new TimeSpan(0, 0, 0, (int) (((float) (slider.Value/100.0))*_duration.TotalSeconds)).ToString(
                    "hh\\:mm\\:ss");
        }

        /// <summary>
        /// Within this page it is written only by position messages that arrive while no drag is
        /// under way.
        /// </summary>
        public float Position { get; set; }

        public event EventHandler ReturnLocalrequested = delegate { };
        private void Screencast_OnClick(object sender, RoutedEventArgs e)
        {
            // Subscribers are notified before the stop command is sent to the remote player.
            ReturnLocalrequested(this, EventArgs.Empty);
            Send(new MediaPlayerMessage {Action = "stop"});
        }

        private void next_Click(object sender, MouseButtonEventArgs e)
        {
            // If the player is not a MediaPlayerContainer or there is no current request, the
            // resulting exception is swallowed and nothing happens.
            try
            {
                (Host.MediaPlayer as MediaPlayerContainer).Next(Host.MediaPlayer.CurrentScreencastedRequest.Creator);
            }catch {}
        }

        private void prev_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
              (Host.MediaPlayer as MediaPlayerContainer).Previous(Host.MediaPlayer.CurrentScreencastedRequest.Creator);
            }catch { }
        }

        private void RemoteControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a screencast channel, the title and navigation buttons keep their markup
            // defaults.
            if (Host.MediaPlayer.CurrentScreencastedChannel == null) return;
            nowplaying.Text = Host.MediaPlayer.CurrentScreencastedChannel.Name;
            // Previous and next are shown only when the current request allows navigation.
            prev.Visibility = Host.MediaPlayer.CurrentScreencastedRequest.AllowNavigation ? Visibility.Visible : Visibility.Collapsed;
            next.Visibility = Host.MediaPlayer.CurrentScreencastedRequest.AllowNavigation ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RemoteControl_OnUnloaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
