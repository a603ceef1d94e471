using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LanmeVio
{
    /// <summary>
    /// The managed iris finder of both device classes. Radii are in the pixels of the bitmaps it
    /// is given, which the callers scale by 1/fact.
    /// </summary>
    class Iriss
    {
        public int fact;
        public int PupilMinR;
        public int PupilMaxR;
        public int LimbusMinR;
        public int LimbusMaxR;
        public int minQuality;
        public int maxQuality;
        public bool cap;

        /// <summary>
        /// The least grey step from the iris out to the eye white that counts as its boundary.
        /// </summary>
        private const int LimbusStep = 20;

        /// <summary>
        /// A new grey copy of the same size; the source is left as it is.
        /// </summary>
        public Bitmap Grayscale(Bitmap source)
        {
            return ExtBitmap.FromGrey(ExtBitmap.Luma(source), source.Width, source.Height);
        }

        /// <summary>
        /// The sharpness of the frame: the mean squared grey difference across each pixel, in x
        /// plus in y. A flat picture gives 0; the sharper and more detailed, the higher.
        /// </summary>
        public int getScore(ref Bitmap bmp)
        {
            int width = bmp.Width, height = bmp.Height;
            byte[] grey = ExtBitmap.Luma(bmp);
            long sum = 0;
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int i = y * width + x;
                    int dx = grey[i + 1] - grey[i - 1];
                    int dy = grey[i + width] - grey[i - width];
                    sum += dx * dx + dy * dy;
                }
            }
            return width > 2 && height > 2 ? (int)(sum / ((width - 2) * (height - 2))) : 0;
        }

        /// <summary>
        /// Returns [pupil r, pupil x, pupil y, iris r, iris x, iris y, score]. The pupil is the
        /// disc of the darkest pixels; the iris boundary is the strongest step up in grey on rays
        /// going left and right from the pupil centre, which eyelids rarely cover. All zeros when
        /// the score is outside minQuality..maxQuality or no eye is found within the radius ranges.
        /// </summary>
        public int[] findIris(ref Bitmap bmp, int score)
        {
            int[] result = new int[7];
            if (score < minQuality || score > maxQuality)
                return result;

            int width = bmp.Width, height = bmp.Height;
            byte[] grey = ExtBitmap.Luma(bmp);
            int min = 255;
            long total = 0;
            foreach (byte g in grey)
            {
                min = Math.Min(min, g);
                total += g;
            }
            int mean = (int)(total / grey.Length);
            // A flat picture has no dark disc.
            if (mean - min < 2 * LimbusStep)
                return result;

            int threshold = min + (mean - min) / 3;
            long count = 0, sumx = 0, sumy = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (grey[y * width + x] <= threshold)
                    {
                        count++;
                        sumx += x;
                        sumy += y;
                    }
                }
            }
            int pr = (int)Math.Round(Math.Sqrt(count / Math.PI));
            if (pr < PupilMinR || pr > PupilMaxR)
                return result;
            int px = (int)(sumx / count), py = (int)(sumy / count);

            // Rays within 30 degrees of left and right; each gives the point of the strongest step.
            List<PointF> points = new List<PointF>();
            for (int a = -30; a <= 30; a += 10)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    double cos = side * Math.Cos(a * Math.PI / 180), sin = Math.Sin(a * Math.PI / 180);
                    int best = LimbusStep, bestr = 0;
                    for (int r = LimbusMinR; r <= LimbusMaxR; r++)
                    {
                        int xo = (int)Math.Round(px + (r + 2) * cos), yo = (int)Math.Round(py + (r + 2) * sin);
                        int xi = (int)Math.Round(px + (r - 2) * cos), yi = (int)Math.Round(py + (r - 2) * sin);
                        if (xo < 0 || yo < 0 || xo >= width || yo >= height)
                            break;
                        int step = grey[yo * width + xo] - grey[yi * width + xi];
                        if (step > best)
                        {
                            best = step;
                            bestr = r;
                        }
                    }
                    if (bestr > 0)
                    {
                        points.Add(new PointF((float)(px + bestr * cos), (float)(py + bestr * sin)));
                    }
                }
            }
            int hits = points.Count;
            if (hits < 7)
                return result;

            // For rays on both sides the mean of the hits is the iris centre.
            int ix = (int)Math.Round(points.Average(p => p.X)), iy = (int)Math.Round(points.Average(p => p.Y));
            double radius = 0;
            foreach (PointF p in points)
                radius += Math.Sqrt((p.X - ix) * (p.X - ix) + (p.Y - iy) * (p.Y - iy));
            int ir = (int)Math.Round(radius / hits);
            if (ir < LimbusMinR || ir > LimbusMaxR)
                return result;

            result[0] = pr;
            result[1] = px;
            result[2] = py;
            result[3] = ir;
            result[4] = ix;
            result[5] = iy;
            result[6] = score;
            return result;
        }

        /// <summary>
        /// One value per pixel of bmp, row by row: 1 inside the limbus circle and outside the
        /// pupil circle, else 0.
        /// </summary>
        public List<int> getMaskbit(Bitmap bmp, circle pupil, circle limbus)
        {
            List<int> mask = new List<int>(bmp.Width * bmp.Height);
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    bool inLimbus = Square(x - limbus.x0) + Square(y - limbus.y0) <= Square(limbus.radius);
                    bool inPupil = Square(x - pupil.x0) + Square(y - pupil.y0) <= Square(pupil.radius);
                    mask.Add(inLimbus && !inPupil ? 1 : 0);
                }
            }
            return mask;
        }

        private static int Square(int v)
        {
            return v * v;
        }
    }
}
