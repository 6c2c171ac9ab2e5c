using System;
using System.Windows;
using System.Windows.Controls;

namespace TrueSuite.Controls
{
    /// <summary>
    /// This class defines a custom control that plays a video through a media element
    /// and notifies listeners when the media is opened, has ended or has failed.
    /// </summary>
    public partial class VideoViewer : UserControl
    {
        /// <summary>
        /// Listeners take no arguments; they must read any state they need from the viewer itself.
        /// </summary>
        public delegate void MediaEvent();
        public delegate void MediaFailedEvent(Exception errorException);

        public event MediaEvent OnMediaOpened;
        public event MediaEvent OnMediaEnded;
        public event MediaFailedEvent OnMediaFailed;

        /// <summary>
        /// Holds the last path given to PlayMedia. Stopping or hiding does not clear it, so the
        /// loop check in MediaEnded still sees the old path.
        /// </summary>
        public string mediaSource = string.Empty;

        /// <summary>
        /// The constructor that hooks up the media element events.
        /// </summary>
        public VideoViewer()
        {
            InitializeComponent();
            _MediaElement.MediaOpened += new RoutedEventHandler(_MediaElement_MediaOpened);
            _MediaElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(_MediaElement_MediaFailed);
            _MediaElement.MediaEnded += new RoutedEventHandler(_MediaElement_MediaEnded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(_MediaElement_IsVisibleChanged);
        }

        /// <summary>
        /// Stops the playing media once the control is hidden.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">the parameters of the change.</param>
        public void _MediaElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only while something is loaded, so hiding an idle viewer raises no
            // OnMediaEnded.
            if (!this.IsVisible && _MediaElement.Source != null)
            {
                _MediaElement.Stop();
                _MediaElement.Source = null;
                if (OnMediaEnded != null)
                {
                    OnMediaEnded();
                }
            }
        }

        /// <summary>
        /// Starts playing the media found at the given relative path.
        /// </summary>
        /// <param name="mediaPath">The relative path of the media.</param>
        public void PlayMedia(string mediaPath)
        {
            mediaSource = mediaPath;
            // Clearing the source first makes the element reload even when mediaPath equals the
            // current source, so the same file restarts from the beginning.
            _MediaElement.Source = null;
            // The XAML sets LoadedBehavior to Manual, so nothing plays until Play is called.
            _MediaElement.Source = new Uri(mediaPath, UriKind.Relative);
            _MediaElement.Play();
        }

        /// <summary>
        /// Pauses the current media.
        /// </summary>
        public void PauseMedia()
        {
            if (_MediaElement.Source != null)
            {
                _MediaElement.Pause();
            }
        }

        /// <summary>
        /// Resumes the current media.
        /// </summary>
        public void PlayMedia()
        {
            if (_MediaElement.Source != null)
            {
                _MediaElement.Play();
            }
        }

        /// <summary>
        /// Stops the current media and clears its source.
        /// </summary>
        public void StopMedia()
        {
            if (_MediaElement.Source != null)
            {
                _MediaElement.Stop();
                _MediaElement.Source = null;
                if (OnMediaEnded != null)
                {
                    OnMediaEnded();
                }
            }
        }

        /// <summary>
        /// Replays the enrollment videos when they end, otherwise notifies the listeners.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">the routed parameters when the event occurs.</param>
        private void _MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Media Ended");
            // With no path recorded, the end of playback notifies nobody.
            if (!string.IsNullOrEmpty(mediaSource))
            {
                // The enrollment clips loop forever by substring match on the path. Listeners
                // never get OnMediaEnded for them from here, only from StopMedia, hiding or
                // cancel.
                if (mediaSource.Contains("Enrollment.wmv") || mediaSource.Contains("mini.wmv"))
                {
                    PlayMedia(mediaSource);
                    return;
                }
                if (OnMediaEnded != null)
                {
                    OnMediaEnded();
                }
            }
        }

        /// <summary>
        /// Hides the media element and notifies the listeners of the failure.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">the parameters holding the error.</param>
        private void _MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Console.WriteLine(e.ErrorException.Message);
            // The element stays hidden after a failure until a later successful open shows it
            // again.
            _MediaElement.Visibility = Visibility.Hidden;
            if (OnMediaFailed != null)
            {
                OnMediaFailed(e.ErrorException);
            }
        }

        /// <summary>
        /// Shows the media element and notifies the listeners.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">the routed parameters when the event occurs.</param>
        private void _MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Media Opened");
            _MediaElement.Visibility = Visibility.Visible;
            if (OnMediaOpened != null)
            {
                OnMediaOpened();
            }
        }

        /// <summary>
        /// Stops and hides the media.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">the routed parameters when the event occurs.</param>
        private void _CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Unlike StopMedia, this does not check for a source, so OnMediaEnded fires even when
            // nothing was loaded.
            _MediaElement.Stop();
            _MediaElement.Source = null;
            _MediaElement.Visibility = Visibility.Hidden;
            if (OnMediaEnded != null)
            {
                OnMediaEnded();
            }
        }
    }
}
