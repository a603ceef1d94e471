using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

// The stand-in camera is chosen by an environment variable, and Pelderio keeps static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanmeVio.Tests
{
    /// <summary>
    /// The test pictures, 640 x 480 24-bit BMPs: an eye (a black pupil of radius 40 in a grey iris
    /// of radius 120, centred at 320, 240, on light skin) and a flat grey one. Use names one as
    /// the stand-in camera's picture until it is disposed.
    /// </summary>
    sealed class EyePicture : IDisposable
    {
        public const int IrisGrey = 100;

        public static readonly string Eye = Draw("eye", true);
        public static readonly string Flat = Draw("flat", false);

        public EyePicture(string path)
        {
            Environment.SetEnvironmentVariable("STANDIN_CAMERA", path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_CAMERA", null);
        }

        private static string Draw(string name, bool eye)
        {
            string path = Path.Combine(Path.GetTempPath(), "lanmevio-test-" + name + ".bmp");
            using (Bitmap bmp = new Bitmap(640, 480, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(eye ? Color.FromArgb(230, 205, 190) : Color.FromArgb(128, 128, 128));
                    if (eye)
                    {
                        g.FillEllipse(new SolidBrush(Color.FromArgb(IrisGrey, IrisGrey, IrisGrey)), 200, 120, 240, 240);
                        g.FillEllipse(Brushes.Black, 280, 200, 80, 80);
                    }
                }
                bmp.Save(path, ImageFormat.Bmp);
            }
            return path;
        }
    }
}
