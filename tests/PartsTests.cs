/*
 * Small checks on helper pieces: error text lookups, copying and filling unmanaged memory, a
 * random source used from several threads, and greyscale conversion in both device classes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AForge.Core;
using LanmeVio.Api;
using UIDAI_Registered_Devices.XML;
using Xunit;

namespace LanmeVio.Tests
{
    public class PartsTests
    {
        [Fact]
        public void GetErrorInfoGivesTheTextOrTheFallback()
        {
            using (AuthResError errors = new AuthResError())
            {
                Assert.Equal("Biometric data did not match", errors.GetErrorInfo(300));
                // A code with no text falls back to a fixed message. getErrorString, by contrast,
                // returns an empty string for an unknown code.
                Assert.Equal("Error information not found.", errors.GetErrorInfo(933));
            }
        }

        [Fact]
        public void GetErrorStringGivesTheTextOrEmpty()
        {
            Assert.Equal("Capture Timeout", PelderioUtil.getErrorString(PelderioUtil.CaptTimeOut));
            Assert.Equal("", PelderioUtil.getErrorString(42));
        }

        [Fact]
        public void SystemToolsCopiesAndFillsUnmanagedMemory()
        {
            IntPtr src = Marshal.AllocHGlobal(8), dst = Marshal.AllocHGlobal(8);
            try
            {
                Marshal.Copy(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0, src, 8);
                // CopyUnmanagedMemory returns the destination pointer it was given.
                Assert.Equal(dst, SystemTools.CopyUnmanagedMemory(dst, src, 8));
                byte[] copied = new byte[8];
                Marshal.Copy(dst, copied, 0, 8);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, copied);

                // Only the low byte of 0x1FF is written, giving 0xFF in each of the 4 bytes. Bytes
                // 5 to 8 keep the copied values.
                SystemTools.SetUnmanagedMemory(dst, 0x1FF, 4);
                Marshal.Copy(dst, copied, 0, 8);
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 5, 6, 7, 8 }, copied);
            }
            finally
            {
                Marshal.FreeHGlobal(src);
                Marshal.FreeHGlobal(dst);
            }
        }

        [Fact]
        public void ThreadSafeRandomStaysInRangeFromSeveralThreads()
        {
            ThreadSafeRandom random = new ThreadSafeRandom();
            int[][] drawn = Enumerable.Range(0, 4)
                .Select(t => Task.Run(() => Enumerable.Range(0, 10000).Select(i => random.Next(80, 100)).ToArray()))
                .Select(t => t.Result).ToArray();
            // Next(80, 100) excludes 100, so the values run from 80 to 99. The 40000 draws over
            // four tasks are expected to reach all 20 of them.
            Assert.All(drawn.SelectMany(d => d), v => Assert.InRange(v, 80, 99));
            Assert.Equal(20, drawn.SelectMany(d => d).Distinct().Count());
        }

        [Fact]
        public void ProcessImageAveragesTheChannelsAndKeepsAlpha()
        {
            using (Bitmap bmp = new Bitmap(3, 2))
            {
                bmp.SetPixel(1, 1, Color.FromArgb(200, 90, 60, 30));
                foreach (Bitmap grey in new[] { new Pelderio().processImage(bmp), new PelderioEconSystem().processImage(bmp) })
                {
                    // Each channel becomes (90 + 60 + 30) / 3 = 60 and alpha 200 is kept, and both
                    // classes must agree.
                    Assert.Equal(Color.FromArgb(200, 60, 60, 60).ToArgb(), grey.GetPixel(1, 1).ToArgb());
                }
            }
        }
    }
}
