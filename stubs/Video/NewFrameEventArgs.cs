// Stand-in for AForge.Video, the video library that no registry serves: the frame event of a
// video source, with only the members that the project calls.
using System;
using System.Drawing;

namespace AForge.Video
{
    /// <summary>
    /// Raised by a video source for every new frame; the source owns Frame, so a handler that keeps
    /// it must clone it.
    /// </summary>
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        private Bitmap frame;

        public NewFrameEventArgs(Bitmap frame)
        {
            this.frame = frame;
        }

        public Bitmap Frame
        {
            get { return frame; }
        }
    }
}
