// Stand-in for AForge.Controls' video player control, which no registry serves: it only passes
// Start and Stop on to its video source, with the members that the project calls.
using System.Windows.Forms;
using AForge.Video.DirectShow;

namespace AForge.Controls
{
    public class VideoSourcePlayer : Control
    {
        private VideoCaptureDevice videoSource;

        public VideoCaptureDevice VideoSource
        {
            get { return videoSource; }
            set { videoSource = value; }
        }

        public bool IsRunning
        {
            get { return videoSource != null && videoSource.IsRunning; }
        }

        public void Start()
        {
            if (videoSource != null)
                videoSource.Start();
        }

        public void SignalToStop()
        {
            if (videoSource != null)
                videoSource.SignalToStop();
        }

        /// <summary>
        /// Does nothing when there is no source.
        /// </summary>
        public void Stop()
        {
            if (videoSource != null)
                videoSource.Stop();
        }
    }
}
