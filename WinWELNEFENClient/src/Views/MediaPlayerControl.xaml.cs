using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for MediaPlayerControl.xaml
    /// </summary>
    public partial class MediaPlayerControl : UserControl
    {
        /// <summary>
        /// Ticks once a second while a video is shown and copies the playback position into the
        /// timeline and the time counter.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// True between Play and Pause, Stop or the end of the media; OnTick only updates the
        /// timeline while this is set.
        /// </summary>
        private bool _IsPlaying = false;
        /// <summary>
        /// True only while the left button is held on the timeline. It keeps OnTick from
        /// overwriting a drag, and it lets only user changes of the slider move the media.
        /// </summary>
        private bool _IsSeeking = false;

        public MediaPlayerControl()
        {
            InitializeComponent();            
            // Registered with handledEventsToo set to true because the slider's thumb and track
            // mark these mouse events handled. A plain XAML handler would not see them, and
            // _IsSeeking would never change.
            this.TimelineSlider.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(timelineSlider_MouseLeftButtonUp), true);
            this.TimelineSlider.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(timelineSlider_MouseLeftButtonDown), true);
        }
        /// <summary>
        /// Function for getting Time Line position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTick(object sender, EventArgs e)
        {
            try
            {
                if (!_IsSeeking && _IsPlaying)
                {
                    // Timeline units are milliseconds, matching the Maximum set in
                    // Element_MediaOpened.
                    TimelineSlider.Value = VideoMediaElement.Position.TotalMilliseconds;
                    // The backslash escapes the colon for the TimeSpan custom format. "mm" is the
                    // minutes part only, so 1:05:30 shows as "05:30".
                    duration.Text = VideoMediaElement.Position.ToString("mm\\:ss");
                }
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Event Handler to change the volume when the Volume slider is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ChangeMediaVolume(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            try
            {
                this.SetVolume(); // calling to setVolume function
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Event Handler to perform action when media opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Element_MediaOpened(object sender, EventArgs e)
        {
            try
            {
                // When the duration is unknown, Maximum is not updated and keeps its earlier
                // value.
                if (VideoMediaElement.NaturalDuration.HasTimeSpan)
                {
                    TimelineSlider.Maximum = VideoMediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
                }
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Event Handler to perform action when media ended
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Element_MediaEnded(object sender, EventArgs e)
        {
            try
            {
                // Stop rewinds to the start. With LoadedBehavior set to Manual, nothing replays
                // until Play is clicked.
                VideoMediaElement.Stop();        // stops the media
                _IsPlaying = false;
                // update the control buttons
                PlayButton.IsEnabled = true;
                PauseButton.IsEnabled = false;
                StopButton.IsEnabled = false;
                // progress timeline and counter should set to start point 
                TimelineSlider.Value = 0;
                duration.Text = "00:00";
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Event Handler to perform action when Time Line slider is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            try
            {
                // Programmatic changes, such as those from OnTick or the resets to 0, also raise
                // ValueChanged. They happen with _IsSeeking false, so they never seek.
                if (_IsSeeking)
                {
                    // Truncates to whole milliseconds, so 83500.7 becomes 83500 ms, shown as
                    // "01:23".
                    var mediaNewPosition = (int)TimelineSlider.Value;
                    var NewmediaTimeSpan = new TimeSpan(0, 0, 0, 0, mediaNewPosition);
                    VideoMediaElement.Position = NewmediaTimeSpan;
                    duration.Text = VideoMediaElement.Position.ToString("mm\\:ss");
                }

            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Function to set volume
        /// </summary>
        private void SetVolume()
        {
            try
            {
                // The volume slider's 0..1 range is the same as the range of MediaElement.Volume.
                VideoMediaElement.Volume = (((double)VolumeSlider.Value));
                // A volume of zero leaves the mute state as it is. Any positive value clears a
                // mute and resets the button.
                if (VolumeSlider.Value > 0)//Unmute the media if user changes the volume range
                {
                    this.VideoMediaElement.IsMuted = false;
                    this.SetMute();
                }
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Event Handler to stop sync when mouse down on Time Line slider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timelineSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _IsSeeking = true;
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Event Handler to start sync when mouse up on Time Line slider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timelineSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Ticks resume from here, and later slider changes no longer seek.
                _IsSeeking = false;
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// Function called when video file selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                this._timer.Interval = TimeSpan.FromMilliseconds(1000);
                this._timer.Tick += new EventHandler(this.OnTick);
                this._timer.Start();
                //Set the volume for Video
                this.SetVolume();
                //Play the timeline from 0
                TimelineSlider.Value = 0;
                _IsPlaying = true;
                this.PauseButton.IsEnabled = true;
                this.PlayButton.IsEnabled = false;
                this.StopButton.IsEnabled = true;
                // Clears any format error left by the previously shown item.
                this.ErrorText.Visibility = Visibility.Hidden;
                // LoadedBehavior is Manual, so the media only starts on this explicit Play.
                VideoMediaElement.Play();
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }
        /// <summary>
        /// On Click handler to play the media
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _IsPlaying = true;
                // Reapplies the slider volume. With a volume above zero, this also clears a mute
                // set earlier.
                this.SetVolume();
                this.PauseButton.IsEnabled = true;
                this.PlayButton.IsEnabled = false;
                this.StopButton.IsEnabled = true;
                VideoMediaElement.Play();
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// On Click handler to Pause the media
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.PauseButton.IsEnabled = false;
                this.PlayButton.IsEnabled = true;
                this.StopButton.IsEnabled = true;
                VideoMediaElement.Pause();
                // With this cleared, OnTick stops moving the timeline, so it stays at the paused
                // position.
                _IsPlaying = false;
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// On Click hnadler to stop the media
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.PauseButton.IsEnabled = false;
                this.PlayButton.IsEnabled = true;
                this.StopButton.IsEnabled = false;
                VideoMediaElement.Stop();
                // progress timeline and counter should set to start point 
                TimelineSlider.Value = 0;
                duration.Text = "00:00";
                _IsPlaying = false;
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }

        /// <summary>
        /// On Click handler for mute button 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.VideoMediaElement.IsMuted = !this.VideoMediaElement.IsMuted;
                this.SetMute();
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }
        /// <summary>
        /// Function to Set the mute image
        /// </summary>
        private void SetMute()
        {
            try
            {
                if (this.VideoMediaElement.IsMuted)
                {
                    // A key missing from the application resources gives null, which leaves the
                    // button with its default style.
                    this.MuteButton.Style = Application.Current.Resources["UnmuteButton"] as Style;
                    // The label names the action the next click will perform.
                    this.MuteButton.Content = "Unmute";
                }
                else
                {
                    this.MuteButton.Style = Application.Current.Resources["MuteButton"] as Style;
                    this.MuteButton.Content = "Mute";
                }
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }

        }

        /// <summary>
        /// Function to handle unsupported video formats
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            try
            {
                VideoMediaElement.Stop();
                // All transport buttons stay disabled until a new DataContext re-enables them.
                this.PlayButton.IsEnabled = false;
                this.PauseButton.IsEnabled = false;
                this.StopButton.IsEnabled = false;
                // The message uses the source's extension, so "clip.mkv" gives ".mkv format not
                // supported."
                string format = System.IO.Path.GetExtension(VideoMediaElement.Source.ToString());
                string Error = string.Format("{0} format not supported.", format);
                this.ErrorText.Content = Error;
                this.ErrorText.Visibility = Visibility.Visible;
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message + "Stacktrace:" + Ex.StackTrace));
            }
        }
    }
}
