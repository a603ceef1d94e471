using System;
using System.Drawing;

namespace LanmeVio
{
    /// <summary>
    /// The captured image with its detection result and its capture kind (1, 2, 3 or 7).
    /// </summary>
    public class IrisEventArg : EventArgs
    {
        public int[] result;
        public Bitmap frame;
        public int kind;

        public IrisEventArg(int[] result, Bitmap frame, int kind)
        {
            this.result = result;
            this.frame = frame;
            this.kind = kind;
        }
    }
}
