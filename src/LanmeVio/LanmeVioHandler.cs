/*
 * Wraps a Pelderio iris capture object behind a device-query and capture API and reports results
 * through the CallHandler event. The constructor subscribes to three Pelderio events. InitDevice
 * must succeed before BeginCapture does anything, because only InitDevice sets isInit. During
 * capture, each preview frame is scaled to 160x120, reduced to one byte per pixel and passed to
 * CallHandler with complete false. Once captureTimeOut has passed, a frame goes out with the
 * timeout status instead and capture is stopped. A completed image is stored first. When its ISO
 * template follows, the result is either delivered with complete true or, if it is below the
 * quality threshold, capture is restarted.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using AForge.Core;
using SearchLibrary;


namespace LanmeVio
{
    /// <summary>
    /// Adapts Pelderio events to one HandlerFunction callback that carries both preview frames and
    /// the final capture.
    /// </summary>
    public class LanmeVioHandler
    {
        /// <summary>
        /// Capture native image handler
        /// </summary>
        /// <param name="ImgData">captured iris image as byte array </param>
        /// <param name="ISOFeature">ISO iris template</param>
        /// <param name="ErrMsg">error message</param>
        /// <param name="complete">true or false</param>
        public delegate void HandlerFunction(byte[] ImgData, int height, int width, int status, String ErrMsg, Boolean complete, Byte[] ISOFeature, int quality, int FinNFIQ);
        /// <summary>
        /// The event is invoked directly, with no null check, so a handler must be attached before
        /// BeginCapture. Preview calls pass status 0 or CaptTimeOut with complete false and a null
        /// template. The final call passes complete true, the ISO template, and the quality score
        /// twice.
        /// </summary>
        public event HandlerFunction CallHandler;
        
        private string DeviceMake = "Pelderio Identification Solutions Pvt. Ltd.";
        private string DeviceModel = "EPI-1000";
        private string DeviceSerialNo = "N/A";
        private int DeviceType = 1;
        private int DeviceId;
        private int VendorId;
        Pelderio pelderio;
        /// <summary>
        /// Timeout in milliseconds. It stays 0 until SetCaptureTimeout is called, and with 0 every
        /// frame that arrives after captureStart takes the timeout branch.
        /// </summary>
        private int captureTimeOut;
        /// <summary>
        /// Threshold compared against the stored iris score in CaptureCompletedIso. The default of
        /// 0 accepts any nonnegative score.
        /// </summary>
        private int quality;
        private Boolean isInit = false;
        int start;
        DateTime stop;
        DateTime captureStart;
        private String BioType;

        /// <summary>
        /// Parent is not used. If construction fails, pelderio stays null and every later call logs
        /// an exception instead of reaching the device.
        /// </summary>
        public LanmeVioHandler(object Parent)
        {
            // Any exception from environment setup, construction or event subscription is written
            // to the console and swallowed. If a later subscription throws, the handler can be
            // left with a Pelderio object that has only some of its events wired.
            try
            {
                Pelderio.AddEnvironmentPaths();
                pelderio = new Pelderio();
                pelderio.FrameRecieve += new OnFrameRecieve(this.FinalVideo_NewFrame);
                pelderio.captureCompletedImage += new OnCaptureCompletedImage(this.CaptureCompletedImage);
                pelderio.CaptureCompletedIso += new OnCaptureCompletedISO(this.CaptureCompletedIso);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Object Creation Fail :" + ex.ToString());
            }
        }

        /// <summary>
        /// These are filled by CaptureCompletedImage and read by CaptureCompletedIso. The image
        /// event must arrive before its ISO event for the delivered image and score to belong
        /// together.
        /// </summary>
        private byte[] rawImagebyte;
        private int rawWidth;
        private int rawHeight;
        private int rawQuality;

        public void BeginCapture()
        {
            try
            {
                if(isInit)
                {
                    // The timeout window starts here, before the first frame can arrive; with
                    // captureTimeOut 5000 and start at 10:00:00.000, frames after 10:00:05.000
                    // report a timeout.
                    captureStart = DateTime.Now;
                    stop = captureStart.AddMilliseconds(captureTimeOut);
                    pelderio.StartPreview();
                    pelderio.StartAutoCapture((int)Constants.ISOTYPE, (int)Constants.NOT_KNOWN, true);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("BeginCapture : " + ex.ToString());
            }
        }

        public int GetAttachedDeviceID()
        {
            // -1 means no device is connected, 1003 means a device is connected, and 0 means the
            // query threw an exception.
            int codeVal = -1;
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    codeVal = 1003;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAttachedDeviceID :" + ex.ToString());
                codeVal = 0;
            }
            return codeVal;
        }
        public int GetAttachedDeviceVendorID()
        {
            // The string from getVid is parsed as a decimal integer. A parse failure is logged and
            // -1 is returned, the same value as when no device is connected.
            int codeVal = -1;
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    string vid = pelderio.getVid();
                    codeVal = Int32.Parse(vid);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetAttachedDeviceVendorID :" + ex.ToString());
            }
            return codeVal;
        }
        /// <summary>
        /// This getter and the next three return a fixed field only while pelderio reports a
        /// connected device. Otherwise they return null (or -1 for the type), including when the
        /// query throws.
        /// </summary>
        public string GetDeviceMake()
        {
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    return DeviceMake;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetDeviceMake :" + ex.ToString());
            }
            return null;
        }
        public string GetDeviceModel()
        {
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    return DeviceModel;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetDeviceModel :" + ex.ToString());
            }
            return null;
        }
        public string GetDeviceSerialNumber()
        {
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    return DeviceSerialNo;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetDeviceModel :" + ex.ToString());
            }
            return null;
        }
        public int GetDeviceType()
        {
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    return DeviceType;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetDeviceModel :" + ex.ToString());
            }
            return -1;
        }
        /// <summary>
        /// The id argument is not read. It returns 0 and sets isInit only when a device is
        /// connected and InitializeDevice succeeds. Otherwise it returns -1, including when an
        /// exception occurs.
        /// </summary>
        public int InitDevice(int id)
        {
            int codeVal = -1;
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    if (pelderio.InitializeDevice())
                    {
                        codeVal = 0;
                        isInit = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitDevice :" + ex.ToString());
            }
            return codeVal;
        }
        public void SetCaptureTimeout(int val)
        {
            captureTimeOut = val;
        }
        public void SetThresholdQuality(int val)
        {
            quality = val;
        }
        /// <summary>
        /// isInit is cleared only after finalizeDevice runs while a device is reported connected.
        /// If the device is already gone, isInit stays true.
        /// </summary>
        public void unInitDevice()
        {
            try
            {
                if (pelderio.isDeviceConnected())
                {
                    pelderio.finalizeDevice();
                    isInit = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("unInitDevice :" + ex.ToString());
            }
        }
        private void FinalVideo_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            DateTime t2 = DateTime.Now; 
            
            // Every frame is compared with captureStart. The comparison is strict, so with a
            // timeout of 5000 a frame exactly 5000 ms after BeginCapture is still a normal
            // preview.
            if ((t2 - captureStart).TotalMilliseconds > captureTimeOut)
            {
                Console.WriteLine("Capture Time Out");
                // Auto capture and preview are asked to stop before the caller is handed the
                // timeout frame.
                pelderio.StopAutoCapture();
                pelderio.StopPreview();

                // The event frame is cloned, and both bitmaps are disposed after the callback
                // returns. imgData is a separate array, so the handler may keep it.
                Bitmap tempframe = (Bitmap)eventArgs.Frame.Clone();
                // The frame is scaled to a fixed 160x120 whatever its size. A 640x480 frame
                // shrinks by a quarter on each side, while frames of other proportions are
                // stretched.
                Bitmap resizedImage = ResizeBitmap(tempframe, 160, 120);
                Byte[] imgData = BitmapToByteArray(resizedImage);

                CallHandler(imgData, resizedImage.Height, resizedImage.Width, PelderioUtil.CaptTimeOut,
                    PelderioUtil.getErrorString(PelderioUtil.CaptTimeOut), false, null, 0, 0);
                tempframe.Dispose();
                resizedImage.Dispose();
            }
            else
            {
                Bitmap tempframe = (Bitmap)eventArgs.Frame.Clone();
                Bitmap resizedImage = ResizeBitmap(tempframe, 160, 120);
                Byte[] imgData = BitmapToByteArray(resizedImage);

                CallHandler(imgData, resizedImage.Height, resizedImage.Width, 0, "", false, null, 0, 0);
                tempframe.Dispose();
                resizedImage.Dispose();
            }
        }

        /// <summary>
        /// Only stores the image and its quality, the iris score in result[6]; the caller is
        /// notified when the ISO template arrives.
        /// </summary>
        private void CaptureCompletedImage(object sender, IrisEventArg arg)
        {
            Bitmap tempframe = (Bitmap)arg.frame.Clone();
            rawImagebyte = BitmapToByteArray(tempframe);
            rawWidth = tempframe.Width;
            rawHeight = tempframe.Height;
            rawQuality = arg.result[6];
            tempframe.Dispose();
        }
        private void CaptureCompletedIso(object sender, byte[] ISO)
        {
            try
            {
                // nfiq is the score stored from the last completed image.
                int nfiq = rawQuality;
                pelderio.StopAutoCapture();
                pelderio.StopPreview();
                // Below the threshold quality the capture starts again, until the frame handler
                // reports the timeout.
                if (nfiq < quality)
                {
                    // Restarting reuses the original captureStart, so retries share the single
                    // timeout window that began in BeginCapture.
                    pelderio.StartPreview();
                    pelderio.StartAutoCapture((int)Constants.ISOTYPE, (int)Constants.NOT_KNOWN, true);
                    return;
                }

                // The final image is delivered at its full captured size, unlike the 160x120
                // previews. The score is passed as both quality and FinNFIQ.
                CallHandler(rawImagebyte, rawHeight, rawWidth, 0, "", true, ISO, nfiq, nfiq);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Completed : " + ex.ToString());
            }
        }
        /// <summary>
        /// Builds an array of Width*Height bytes, one per pixel, taken from the first byte of each
        /// 24-bit pixel. In Format24bppRgb memory order that first byte is the blue component, and
        /// for a grey image all three components are equal. LockBits supplies the pixels in 24bpp
        /// form even when the source bitmap uses another format.
        /// </summary>
        private unsafe Byte[] BitmapToByteArray(Bitmap image)
        {
            int x, y;
            int Height = image.Height;
            int Width = image.Width;
            Byte[] raw = new Byte[Width * Height];

            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            BitmapData BmpData = image.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            int i = 0;
            byte* pt = (byte*)BmpData.Scan0;
            // nOffset skips the padding at the end of each row, because the stride is rounded up
            // to a multiple of 4. A 160-pixel row is 480 bytes with nOffset 0, while a 161-pixel
            // row of 483 bytes has stride 484 and nOffset 1.
            int nOffset = BmpData.Stride - Width * 3;

            for (y = 0; y < Height; ++y)
            {
                for (x = 0; x < Width; ++x)
                {
                    raw[i] = *pt;
                    i++;
                    pt += 3;
                }
                pt += nOffset;
            }
            image.UnlockBits(BmpData);
            return raw;
        }

        private Bitmap ResizeBitmap(Bitmap sourceBMP, Int32 width, Int32 height)
        {
            // new Bitmap(width, height) creates a 32bpp ARGB bitmap. DrawImage then stretches the
            // whole source to fill it using the Graphics default interpolation.
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
                g.DrawImage(sourceBMP, 0, 0, width, height);
            return result;
        }
        /// <summary>
        /// Only the exact, case-sensitive string "IIR" is stored. Any other value leaves BioType
        /// unchanged, and a null val throws.
        /// </summary>
        public void SetFingerprintBiometricDataType(string val)
        {
            if(val.Equals("IIR"))
                BioType = val;
        }
    }
}
