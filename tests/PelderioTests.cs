/*
 * Runs Pelderio captures on the picture set by EyePicture and checks the events each capture kind
 * raises through CaptureEvents. Capture attaches the events, then calls InitializeDevice,
 * StartPreview and StartAutoCapture in that order. CaptureEye wraps Capture for the eye picture
 * and calls finalizeDevice in a finally block. WithTimeOut sets the capture timeout, which is
 * static, and resets it to 0 afterwards so that later tests are not cut short.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using Xunit;

namespace LanmeVio.Tests
{
    /// <summary>
    /// Pelderio on the stand-in camera, finding the iris with the native stand-in.
    /// </summary>
    public class PelderioTests
    {
        private static CaptureEvents Capture(Pelderio device, int kind)
        {
            // Built before InitializeDevice, so its handlers are attached before the device can
            // raise anything.
            CaptureEvents events = new CaptureEvents(device);
            Assert.True(device.InitializeDevice());
            Assert.True(device.StartPreview());
            Assert.True(device.StartAutoCapture(kind, 1, true));
            return events;
        }

        /// <summary>
        /// Captures the eye picture as the given kind and checks what the capture raised.
        /// </summary>
        private static void CaptureEye(int kind, Action<CaptureEvents> check)
        {
            using (new EyePicture(EyePicture.Eye))
            {
                Pelderio device = new Pelderio();
                try
                {
                    CaptureEvents events = Capture(device, kind);
                    // Kind 3 is judged by its image alone, so the wait is on ImageArrived. The
                    // other kinds wait for their ISO record.
                    Assert.True((kind == 3 ? events.ImageArrived : events.IsoArrived).Wait(CaptureEvents.Wait));
                    check(events);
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
            CaptureEye(7, events =>
            {
                Assert.True(events.ImageBeforeIso);
                // Kind 7 delivers a 400 x 300 image, the same size as the handler's final capture.
                Assert.Equal(new Size(400, 300), events.Image.frame.Size);
                Assert.Equal(7, events.Image.kind);
                CaptureEvents.AssertIsoRecord(events.Iso, 1);
            });
        }

        [Fact]
        public void Kind1GivesTheWholeGreyFrameWithItsQualityThenAnIsoRecord()
        {
            CaptureEye(1, events =>
            {
                Assert.True(events.ImageBeforeIso);
                Bitmap frame = events.Image.frame;
                Assert.Equal(new Size(640, 480), frame.Size);
                Color skin = frame.GetPixel(20, 20);
                // Equal channels at (20, 20) show that the skin colour was turned to grey.
                Assert.True(skin.R == skin.G && skin.G == skin.B);
                // result[3] is near the drawn iris radius of 120, and result[7] must lie in
                // 1..100.
                Assert.InRange(events.Image.result[3], 117, 123);
                Assert.InRange(events.Image.result[7], 1, 100);
                CaptureEvents.AssertIsoRecord(events.Iso, 1);
            });
        }

        [Fact]
        public void Kind3GivesTheK3ImageWithThePupilAtItsCentre()
        {
            CaptureEye(3, events =>
            {
                Bitmap k3 = events.Image.frame;
                Assert.Equal(new Size(384, 288), k3.Size);
                // The pupil sits at the K3 centre (192, 144). At 80 px to its right, inside the
                // iris, the grey stays exactly IrisGrey, unlike the raised grey in fromfile2's
                // image.
                Assert.True(k3.GetPixel(192, 144).R < 10);
                Assert.Equal(EyePicture.IrisGrey, k3.GetPixel(192 + 80, 144).R);
            });
        }

        /// <summary>
        /// Runs the checks on a device with the given capture timeout, and turns it off after.
        /// </summary>
        private static void WithTimeOut(string picture, int timeout, Action<Pelderio> check)
        {
            using (new EyePicture(picture))
            {
                Pelderio device = new Pelderio();
                try
                {
                    Assert.True(device.SetCaptureTimeOut(timeout));
                    check(device);
                }
                finally
                {
                    // The timeout is static: turn it off for the other tests.
                    device.SetCaptureTimeOut(0);
                    device.finalizeDevice();
                }
            }
        }

        [Fact]
        public void CaptureTimeOutOnAFlatPictureRaisesCaptureTimeoutOnTime()
        {
            WithTimeOut(EyePicture.Flat, 1000, device =>
            {
                ManualResetEventSlim timedOut = new ManualResetEventSlim();
                Stopwatch clock = new Stopwatch();
                long elapsed = 0;
                // The handler records the time at which CaptureTimeout fires. A 1000 ms timeout
                // must fire within 1000 to 1600 ms of the start, and no image may arrive from the
                // flat picture.
                device.CaptureTimeout += s => { elapsed = clock.ElapsedMilliseconds; timedOut.Set(); };
                clock.Start();
                CaptureEvents events = Capture(device, 7);
                Assert.True(timedOut.Wait(CaptureEvents.Wait));
                Assert.False(events.ImageArrived.IsSet);
                Assert.InRange(elapsed, 1000, 1600);
            });
        }

        [Fact]
        public void AutoCaptureAfterAPreviewLongerThanTheTimeOutStillCaptures()
        {
            WithTimeOut(EyePicture.Eye, 2000, device =>
            {
                CaptureEvents events = new CaptureEvents(device);
                ManualResetEventSlim timedOut = new ManualResetEventSlim();
                device.CaptureTimeout += s => timedOut.Set();
                Assert.True(device.InitializeDevice());
                Assert.True(device.StartPreview());
                // Previewing for 2300 ms, past the 2000 ms timeout, is expected not to use up the
                // timeout. The later auto capture must still deliver its ISO record, and
                // CaptureTimeout must stay unset.
                Thread.Sleep(2300);
                Assert.True(device.StartAutoCapture(7, 1, true));
                Assert.True(events.IsoArrived.Wait(CaptureEvents.Wait));
                Assert.False(timedOut.IsSet);
            });
        }

        [Fact]
        public void FromFileFindsTheCirclesAndMakesTheK7Image()
        {
            using (new EyePicture(EyePicture.Eye))
            {
                Pelderio device = new Pelderio();
                int[] found = device.fromfile1(new Bitmap(EyePicture.Eye));

                Assert.InRange(found[0], 37, 43);
                Assert.InRange(found[1], 318, 322);
                Assert.InRange(found[2], 238, 242);
                Assert.InRange(found[3], 117, 123);
                // The pupil and limbus centres come out equal here, with the score from 41 to 99.
                Assert.Equal(found[1], found[4]);
                Assert.Equal(found[2], found[5]);
                Assert.InRange(found[6], 41, 99);

                // fromfile takes the whole path from a bitmap to the 384 x 288 masked image.
                Assert.Equal(new Size(384, 288), device.fromfile(new Bitmap(EyePicture.Eye)).Size);
            }
        }
    }
}
