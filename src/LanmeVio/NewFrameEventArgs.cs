using System;
using System.Drawing;

namespace LanmeVio
{
    /// <summary>
    /// A preview frame with its score and detection result, in the layout of findIris.
    /// </summary>
    public class NewFrameEventArgs : EventArgs
    {
        private Bitmap frame;
        private int score;
        private int[] result;

        public NewFrameEventArgs(Bitmap frame, int score, int[] result)
        {
            this.frame = frame;
            this.score = score;
            this.result = result;
        }

        public Bitmap Frame
        {
            get { return frame; }
        }

        public int Score
        {
            get { return score; }
        }

        public int[] Result
        {
            get { return result; }
        }
    }
}
