/*
 * Drives PelderioEconSystem through initialize, preview and auto capture while an eye picture is
 * shown, and checks the events it raises. Capture subscribes a CaptureEvents before starting, and
 * WithEye runs finalizeDevice even when an assertion fails. The tests cover the image kinds and
 * sizes, the preview timeout, stopping preview during a capture and capturing again after
 * finalizeDevice.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using LanmeVio.Api;
using Xunit;

namespace LanmeVio.Tests
{
    /// <summary>
    /// PelderioEconSystem on the native stand-in camera, finding the iris with Iriss.
    /// </summary>
    public class EconSystemTests
    {
        private static CaptureEvents Capture(PelderioEconSystem device, int kind)
        {
            // Subscribed before StartAutoCapture, so an event raised at once is not lost.
            CaptureEvents events = new CaptureEvents(device);
            Assert.True(device.InitializeDevice());
            Assert.True(device.StartPreview());
            Assert.True(device.StartAutoCapture(kind, 1, true));
            // Kind 7 is followed by its ISO record, so the wait is on the record; other kinds wait
            // only for the image.
            Assert.True((kind == 7 ? events.IsoArrived : events.ImageArrived).Wait(CaptureEvents.Wait));
            return events;
        }

        /// <summary>
        /// The zone around an iris of radius about 120 (3.2 r x 2.4 r).
        /// </summary>
        private static void AssertZoneSize(Bitmap image)
        {
            // For r = 120 the zone is 384 x 288; these ranges accept r from 117 to 123, for
            // example r = 117 gives 374 x 280.
            Assert.InRange(image.Width, 374, 394);
            Assert.InRange(image.Height, 280, 296);
        }

        [Fact]
        public void WithoutTheCameraNothingIsConnected()
        {
            PelderioEconSystem device = new PelderioEconSystem();
            Assert.False(device.isDeviceConnected());
            Assert.False(device.InitializeDevice());
        }

        /// <summary>
        /// Runs the checks on a device that shows the eye picture, and finalizes it after.
        /// </summary>
        private static void WithEye(Action<PelderioEconSystem> check)
        {
            using (new EyePicture(EyePicture.Eye))
            {
                PelderioEconSystem device = new PelderioEconSystem();
                try
                {
                    check(device);
                }
                finally
                {
                    device.finalizeDevice();
                }
            }
        }

        [Fact]
        public void Kind7GivesTheK7ImageThenItsIsoRecord()
        {
            WithEye(device =>
            {
                CaptureEvents events = Capture(device, 7);
                Assert.True(events.ImageBeforeIso);
                AssertZoneSize(events.Image.frame);
                CaptureEvents.AssertIsoRecord(events.Iso, 1);
            });
        }

        [Fact]
        public void Kind3GivesTheK3AndKind1TheWholeFrame()
        {
            WithEye(device =>
            {
                AssertZoneSize(Capture(device, 3).Image.frame);

                IrisEventArg whole = Capture(device, 1).Image;
                Assert.Equal(new Size(640, 480), whole.frame.Size);
                // Index 3 holds the iris radius in the layout of findIris.
                Assert.InRange(whole.result[3], 116, 124);
            });
        }

        [Fact]
        public void PreviewStopsAtTheCaptureTimeOut()
        {
            WithEye(device =>
            {
                Stopwatch clock = new Stopwatch();
                long lastFrame = 0;
                // Keeps the time of the latest preview frame; it stays 0 if none arrives.
                device.FrameRecieve += (s, e) => lastFrame = clock.ElapsedMilliseconds;
                try
                {
                    Assert.True(device.SetCaptureTimeOut(1000));
                    Assert.True(device.InitializeDevice());
                    clock.Start();
                    Assert.True(device.StartPreview());
                    Thread.Sleep(2500);
                    // With the timeout at 1000, the last frame must come after the start and by
                    // 1500 ms, so frames stop well before the 2500 ms sleep ends.
                    Assert.InRange(lastFrame, 1, 1500);
                }
                finally
                {
                    // Puts the timeout back to 0 even when an assertion fails.
                    device.SetCaptureTimeOut(0);
                }
            });
        }

        [Fact]
        public void CapturesWhenPreviewIsStoppedDuringACaptureAndStartedAgain()
        {
            WithEye(device =>
            {
                CaptureEvents events = new CaptureEvents(device);
                Assert.True(device.InitializeDevice());
                Assert.True(device.StartPreview());
                Assert.True(device.StartAutoCapture(7, 1, true));
                Assert.True(device.StopPreview());
                Thread.Sleep(200);
                // No image within 200 ms shows that stopping the preview halted the capture.
                Assert.False(events.ImageArrived.IsSet);

                Assert.True(device.StartPreview());
                Assert.True(device.StartAutoCapture(7, 1, true));
                Assert.True(events.IsoArrived.Wait(CaptureEvents.Wait));
            });
        }

        [Fact]
        public void CapturesAgainAfterACaptureAndAfterFinalizeDevice()
        {
            WithEye(device =>
            {
                Capture(device, 7);
                Capture(device, 7);
                // finalizeDevice between captures must succeed and leave the device able to
                // initialize and capture again.
                Assert.True(device.finalizeDevice());
                Capture(device, 7);
            });
        }
    }
}
