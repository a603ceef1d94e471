/*
 * Drives LanmeVioHandler through its device calls and BeginCapture, records every callback it
 * raises, and checks their order and contents. Handler builds a new handler whose callback adds a
 * snapshot to the callbacks list under a lock. It sets ended once a capture completes or reports a
 * non-zero status. Each test waits on ended, shuts the device down and then inspects the list.
 * xUnit makes a new class instance per test, so callbacks and ended start empty for each fact.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Xunit;

namespace LanmeVio.Tests
{
    /// <summary>
    /// LanmeVioHandler as a calling program uses it, on the stand-in camera.
    /// </summary>
    public class HandlerTests
    {
        /// <summary>
        /// A copy of one callback's arguments. Length keeps only the image array's length, not the
        /// array.
        /// </summary>
        private class Callback
        {
            public int Height, Width, Status, Quality, Nfiq, Length;
            public string ErrMsg;
            public bool Complete;
            public byte[] Iso;
        }

        /// <summary>
        /// Adding to the list and counting it both take the lock, so the test can read a stable
        /// count while a capture may still be raising callbacks.
        /// </summary>
        private readonly List<Callback> callbacks = new List<Callback>();
        /// <summary>
        /// Set by the first callback that ends a capture, either a completed capture or any
        /// non-zero status. Tests wait on it with CaptureEvents.Wait as the limit.
        /// </summary>
        private readonly ManualResetEventSlim ended = new ManualResetEventSlim();

        private LanmeVioHandler Handler()
        {
            LanmeVioHandler handler = new LanmeVioHandler(null);
            // Only img.Length is read from the image, so every callback must pass a non-null img.
            handler.CallHandler += (img, height, width, status, err, complete, iso, quality, nfiq) =>
            {
                lock (callbacks)
                    callbacks.Add(new Callback { Height = height, Width = width, Status = status, ErrMsg = err, Complete = complete, Iso = iso, Quality = quality, Nfiq = nfiq, Length = img.Length });
                if (complete || status != 0)
                    ended.Set();
            };
            return handler;
        }

        private int Count()
        {
            lock (callbacks)
                return callbacks.Count;
        }

        [Fact]
        public void WithoutTheScannerThereIsNoDevice()
        {
            LanmeVioHandler handler = Handler();
            // With no EyePicture set, no device is found: the ID is -1, InitDevice returns -1 and
            // the make is null.
            Assert.Equal(-1, handler.GetAttachedDeviceID());
            Assert.Equal(-1, handler.InitDevice(0));
            Assert.Null(handler.GetDeviceMake());
        }

        [Fact]
        public void BeginCaptureGivesPreviewsThenTheCapture()
        {
            using (new EyePicture(EyePicture.Eye))
            {
                LanmeVioHandler handler = Handler();
                Assert.Equal(1003, handler.GetAttachedDeviceID());
                Assert.Equal("EPI-1000", handler.GetDeviceModel());
                handler.SetCaptureTimeout(CaptureEvents.Wait);
                Assert.Equal(0, handler.InitDevice(0));

                handler.BeginCapture();
                Assert.True(ended.Wait(CaptureEvents.Wait));
                handler.unInitDevice();
                // Two counts taken 300 ms apart must match, which shows that no callbacks follow
                // unInitDevice.
                Thread.Sleep(300);
                int count = Count();
                Thread.Sleep(300);
                Assert.Equal(count, Count());

                Callback final = callbacks.Single(c => c.Complete);
                // The previews are the callbacks before the completed one. Each is 160 x 120, so
                // its image length is 19200, while the final capture is 400 x 300, giving 120000.
                List<Callback> previews = callbacks.TakeWhile(c => !c.Complete).ToList();
                Assert.NotEmpty(previews);
                Assert.All(previews, c => Assert.True(c.Status == 0 && c.Width == 160 && c.Height == 120 && c.Length == 160 * 120));
                Assert.Equal(0, final.Status);
                Assert.True(final.Width == 400 && final.Height == 300 && final.Length == 400 * 300);
                Assert.NotNull(final.Iso);
                // The iris score that the driver finds in the picture.
                Assert.Equal(new Pelderio().fromfile1(new Bitmap(EyePicture.Eye))[6], final.Quality);
                Assert.Equal(final.Quality, final.Nfiq);
            }
        }

        [Fact]
        public void BelowTheThresholdQualityItCapturesAgainUntilTheTimeout()
        {
            using (new EyePicture(EyePicture.Eye))
            {
                LanmeVioHandler handler = Handler();
                handler.SetCaptureTimeout(1500);
                // A threshold of 100 is above the 41..99 score this eye gives, so no capture is
                // accepted and the 1500 ms timeout ends the run with CaptTimeOut.
                handler.SetThresholdQuality(100);
                Assert.Equal(0, handler.InitDevice(0));

                handler.BeginCapture();
                Assert.True(ended.Wait(CaptureEvents.Wait));
                handler.unInitDevice();

                Assert.Equal(PelderioUtil.CaptTimeOut, callbacks.First(c => c.Status != 0).Status);
                Assert.DoesNotContain(callbacks, c => c.Complete);
            }
        }

        [Fact]
        public void ShortTimeoutOnAFlatPictureReportsCaptureTimeout()
        {
            using (new EyePicture(EyePicture.Flat))
            {
                LanmeVioHandler handler = Handler();
                // The flat picture has no eye, so only the 500 ms timeout can end the capture,
                // with status -10 and the text "Capture Timeout".
                handler.SetCaptureTimeout(500);
                Assert.Equal(0, handler.InitDevice(0));

                handler.BeginCapture();
                Assert.True(ended.Wait(CaptureEvents.Wait));
                // The counts are taken before unInitDevice, so they show that the timeout by
                // itself stops the callbacks.
                Thread.Sleep(300);
                int count = Count();
                Thread.Sleep(300);
                Assert.Equal(count, Count());
                handler.unInitDevice();

                Callback timeout = callbacks.First(c => c.Status != 0);
                Assert.Equal(-10, timeout.Status);
                Assert.Equal("Capture Timeout", timeout.ErrMsg);
                Assert.DoesNotContain(callbacks, c => c.Complete);
            }
        }
    }
}
