using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace LanmeVio
{
    /// <summary>
    /// The image steps behind the cropped (K3) and the cropped-and-masked (K7) iris images. The
    /// zone around an iris of radius r reaches 0.6 r beyond the circle left and right and 0.2 r
    /// above and below, so it is 3.2 r wide and 2.4 r high: 384 x 288 for r = 120.
    /// </summary>
    static class ExtBitmap
    {
        /// <summary>
        /// The grey of the masked parts of a K7 image.
        /// </summary>
        private const byte MaskGrey = 128;
        /// <summary>
        /// The vertical step in grey that Eyelids takes for an edge.
        /// </summary>
        private const int EdgeStep = 40;
        /// <summary>
        /// Rows next to the iris and pupil circles, whose own edges are not taken for an eyelid.
        /// </summary>
        private const int CircleMargin = 4;

        /// <summary>
        /// Moves every channel away from mid-grey by the factor ((100 + amount) / 100)^2; 15 gives
        /// 1.32, so 200 becomes 223 and 128 stays 128.
        /// </summary>
        public static unsafe Bitmap Contrast(Bitmap source, int amount)
        {
            double factor = Math.Pow((100.0 + amount) / 100.0, 2);
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
                table[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(((i / 255.0 - 0.5) * factor + 0.5) * 255.0)));

            Rectangle rect = new Rectangle(0, 0, source.Width, source.Height);
            Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            BitmapData src = source.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData dst = result.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < rect.Height; y++)
            {
                byte* s = (byte*)src.Scan0 + y * src.Stride;
                byte* d = (byte*)dst.Scan0 + y * dst.Stride;
                for (int x = 0; x < rect.Width * 3; x++)
                    d[x] = table[s[x]];
            }
            result.UnlockBits(dst);
            source.UnlockBits(src);
            return result;
        }

        /// <summary>
        /// Marks the strong horizontal edges, where eyelids lie, white (255) and the rest black.
        /// </summary>
        public static Bitmap Eyelids(Bitmap source)
        {
            int width = source.Width, height = source.Height;
            byte[] grey = Luma(source);
            byte[] edges = new byte[grey.Length];
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int i = y * width + x;
                    int dy = Math.Abs(grey[i + width] - grey[i - width]);
                    int dx = Math.Abs(grey[i + 1] - grey[i - 1]);
                    if (dy > EdgeStep && dy > dx)
                        edges[i] = 255;
                }
            }
            return FromGrey(edges, width, height);
        }

        /// <summary>
        /// The K7 image: the zone around the iris cut from ori, with everything outside the iris
        /// circle, and above the upper or below the lower eyelid edge found in lid, set to
        /// MaskGrey. Null when the zone does not lie inside the picture.
        /// </summary>
        public static Bitmap getEyelids(Bitmap lid, circle pupil, circle iris, Bitmap ori)
        {
            Rectangle zone = Zone(iris);
            if (!new Rectangle(0, 0, ori.Width, ori.Height).Contains(zone))
                return null;

            int width = ori.Width;
            byte[] edges = Luma(lid);
            byte[] grey = Luma(ori);
            byte[] k7 = new byte[zone.Width * zone.Height];
            for (int i = 0; i < k7.Length; i++)
                k7[i] = MaskGrey;

            int r = iris.radius;
            for (int x = iris.x0 - r + 1; x < iris.x0 + r; x++)
            {
                int half = (int)Math.Sqrt((double)r * r - (x - iris.x0) * (x - iris.x0));
                int top = iris.y0 - half, bottom = iris.y0 + half;
                // The eyelids are looked for between the iris circle and the pupil, or the
                // pupil's middle row where the column misses the pupil.
                int dx = x - pupil.x0;
                int pr = pupil.radius + CircleMargin;
                int phalf = Math.Abs(dx) < pr ? (int)Math.Sqrt((double)pr * pr - dx * dx) : 0;
                for (int y = pupil.y0 - phalf; y > top + CircleMargin; y--)
                {
                    if (edges[y * width + x] > 127)
                    {
                        top = y;
                        break;
                    }
                }
                for (int y = pupil.y0 + phalf; y < bottom - CircleMargin; y++)
                {
                    if (edges[y * width + x] > 127)
                    {
                        bottom = y;
                        break;
                    }
                }
                for (int y = top + 1; y < bottom; y++)
                    k7[(y - zone.Y) * zone.Width + x - zone.X] = grey[y * width + x];
            }
            return FromGrey(k7, zone.Width, zone.Height);
        }

        /// <summary>
        /// The K3 image: the zone around the iris, unmasked. Null when the zone does not lie inside
        /// the picture.
        /// </summary>
        public static Bitmap getK3(circle pupil, circle iris, Bitmap source)
        {
            Rectangle zone = Zone(iris);
            if (!new Rectangle(0, 0, source.Width, source.Height).Contains(zone))
                return null;
            return source.Clone(zone, PixelFormat.Format24bppRgb);
        }

        private static Rectangle Zone(circle iris)
        {
            int extx = (int)(0.6 * iris.radius);
            int exty = (int)(0.2 * iris.radius);
            return new Rectangle(iris.x0 - iris.radius - extx, iris.y0 - iris.radius - exty,
                2 * (iris.radius + extx), 2 * (iris.radius + exty));
        }

        /// <summary>
        /// One grey byte per pixel, row by row, with the weights 0.3, 0.59 and 0.11 of the
        /// device classes' grayscale.
        /// </summary>
        internal static unsafe byte[] Luma(Bitmap image)
        {
            int width = image.Width, height = image.Height;
            byte[] grey = new byte[width * height];
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
            {
                byte* p = (byte*)data.Scan0 + y * data.Stride;
                for (int x = 0; x < width; x++, p += 3)
                    grey[y * width + x] = (byte)((11 * p[0] + 59 * p[1] + 30 * p[2] + 50) / 100);
            }
            image.UnlockBits(data);
            return grey;
        }

        /// <summary>
        /// A 24-bit bitmap with the grey value in every channel.
        /// </summary>
        internal static unsafe Bitmap FromGrey(byte[] grey, int width, int height)
        {
            Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
            {
                byte* p = (byte*)data.Scan0 + y * data.Stride;
                for (int x = 0; x < width; x++, p += 3)
                    p[0] = p[1] = p[2] = grey[y * width + x];
            }
            image.UnlockBits(data);
            return image;
        }
    }
}
