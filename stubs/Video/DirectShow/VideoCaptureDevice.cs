// Stand-in for the scanner's DirectShow camera of AForge.Video.DirectShow, which doesn't exist
// here: once started it raises NewFrame with a fresh 640 x 480 copy (the scanner's resolution) of
// the picture that STANDIN_CAMERA names, about 30 times a second on a background thread, until
// it is stopped.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public class VideoCaptureDevice
    {
        private Bitmap picture;
        private Thread thread;
        private volatile bool stopping;

        public event NewFrameEventHandler NewFrame;

        /// <summary>
        /// There is one stand-in device, so the moniker is not kept.
        /// </summary>
        public VideoCaptureDevice(string deviceMoniker)
        {
        }

        public bool IsRunning
        {
            get { return thread != null && thread.IsAlive; }
        }

        /// <summary>
        /// Reads the picture here, so a missing file throws to the caller and not on the thread.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
                return;
            picture = new Bitmap(640, 480, PixelFormat.Format24bppRgb);
            using (Bitmap file = new Bitmap(Environment.GetEnvironmentVariable("STANDIN_CAMERA")))
            using (Graphics g = Graphics.FromImage(picture))
                g.DrawImage(file, 0, 0, 640, 480);
            stopping = false;
            thread = new Thread(WorkerThread);
            thread.IsBackground = true;
            thread.Start();
        }

        public void SignalToStop()
        {
            stopping = true;
        }

        /// <summary>
        /// Waits for the frame thread to end, unless it is the caller.
        /// </summary>
        public void Stop()
        {
            SignalToStop();
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        private void WorkerThread()
        {
            while (!stopping)
            {
                NewFrameEventHandler handler = NewFrame;
                if (handler != null)
                {
                    using (Bitmap frame = (Bitmap)picture.Clone())
                        handler(this, new NewFrameEventArgs(frame));
                }
                Thread.Sleep(33);
            }
        }
    }
}
