/*
 * Subscribes to the image and ISO completion events of either device class and keeps the last of
 * each, with events that tests can wait on; the ISO handler also records whether the image event
 * came first. AssertIsoRecord checks the fixed fields of a returned record at their big-endian
 * offsets.
 */
using System.Linq;
using System.Text;
using System.Threading;
using LanmeVio.Api;
using Xunit;

namespace LanmeVio.Tests
{
    /// <summary>
    /// Collects the events of one auto capture of a device class.
    /// </summary>
    sealed class CaptureEvents
    {
        public const int Wait = 20000;

        public readonly ManualResetEventSlim ImageArrived = new ManualResetEventSlim();
        public readonly ManualResetEventSlim IsoArrived = new ManualResetEventSlim();
        public IrisEventArg Image;
        public byte[] Iso;
        public bool ImageBeforeIso;

        public CaptureEvents(Pelderio device)
        {
            device.captureCompletedImage += OnImage;
            device.CaptureCompletedIso += OnIso;
        }

        public CaptureEvents(PelderioEconSystem device)
        {
            device.captureCompletedImage += OnImage;
            device.CaptureCompletedIso += OnIso;
        }

        private void OnImage(object sender, IrisEventArg arg)
        {
            Image = arg;
            ImageArrived.Set();
        }

        private void OnIso(object sender, byte[] iso)
        {
            // Read before IsoArrived is set, so a waiting test sees the order as it was when the
            // record arrived.
            ImageBeforeIso = ImageArrived.IsSet;
            Iso = iso;
            IsoArrived.Set();
        }

        /// <summary>
        /// The ISO iris record around a JPEG 2000 image: its header, length fields and eye
        /// position byte.
        /// </summary>
        public static void AssertIsoRecord(byte[] iso, int position)
        {
            Assert.Equal("IIR\0" + "020\0", Encoding.ASCII.GetString(iso, 0, 8));
            Assert.Equal(iso.Length, BigEndianInt(iso, 8));
            // The image length at offset 64 leaves out the 68 bytes before the image, so a
            // 2000-byte record holds 1932 image bytes.
            Assert.Equal(iso.Length - 68, BigEndianInt(iso, 64));
            Assert.Equal(position, iso[37]);
            Assert.Equal(7, iso[38]);
            // The 12-byte JPEG 2000 signature box must begin right after those 68 bytes.
            Assert.Equal(new byte[] { 0, 0, 0, 0x0C, 0x6A, 0x50, 0x20, 0x20, 0x0D, 0x0A, 0x87, 0x0A }, iso.Skip(68).Take(12).ToArray());
            Assert.True(iso.Length - 68 <= 2490);
        }

        private static int BigEndianInt(byte[] b, int at)
        {
            return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
        }
    }
}
