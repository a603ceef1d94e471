/*
 * Drives a native camera through P/Invoke: initialising it, starting and stopping preview, and
 * turning each raw YUV frame given to oncallback into a 640x480 bitmap for newframe. newframe
 * raises FrameRecieve and, while a capture is armed, hands single frames to the worker pCheck
 * through pbmp and the next/nextth flags. The worker locates the iris via irisobj and, once
 * result[3] reaches 100, finishes by CapKind: the whole frame, a getK3Image crop, or a getK7Image
 * image compressed to at most 2490 bytes and wrapped by toIIR_2011, each reported by event.
 * Callers run InitializeDevice, StartPreview, then StartAutoCapture.
 */
using System;
using AForge;
using AForge.Controls;
using AForge.Video.DirectShow;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using SearchLibrary;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace LanmeVio.Api
{
    public class PelderioEconSystem
    {

        #region Variables
        private  VideoCaptureDevice VideoCaptureSource;
        private VideoSourcePlayer VideoSourcePlayer1 = new VideoSourcePlayer();
        private String moniker;
        private String vendorId;
        private String str;
        private Double sharpness;
        /// <summary>
        /// Frame checkAutoCapture works on; grayscale converts the bitmap it is given in place and
        /// returns that same object, so this refers to the caller's bitmap, not a copy.
        /// </summary>
        private Bitmap kbitmap;

        private int RONQuality = 0;
        private int minQuality = 0;
        private int maxQuality = 0;
        /// <summary>
        /// Radius bounds in full-frame pixels, set by the constructor to 20..50 for the pupil and
        /// 110..200 for the limbus; checkAutoCapture compares findIris results with them, while
        /// irisobj receives them divided by fact.
        /// </summary>
        private int pupilRadiusMin = 0;
        private int pupilRadiusMax = 0;
        private int limbusRadiusMin = 0;
        private int limbusRadiusMax = 0;
        /// <summary>
        /// Capture timeout in milliseconds; zero or negative disables it, and StartPreview rewrites
        /// any such value to -1. Being static, it is shared by every instance and survives
        /// finalizeDevice.
        /// </summary>
        private static int captureTimeOut = -1;
        /// <summary>
        /// Static frame counter that gates newframe: at 0 every frame is examined; any other value
        /// counts up and wraps to 0 at 10, so setting it to 1 skips the next nine frames.
        /// </summary>
        private static int ChCount = 0;
        /// <summary>
        /// Always set to captureStart plus captureTimeOut; the expiry check in newframe works from
        /// captureStart itself.
        /// </summary>
        private DateTime stop;
        private DateTime captureStart;
        /// <summary>
        /// Armed by StartAutoCapture and cleared by StopAutoCapture, StopPreview and
        /// finalizeDevice; the worker loop runs only while it is set.
        /// </summary>
        private Boolean startcapture = false;
        /// <summary>
        /// Set once setCallback has registered oncall, so later StartPreview calls only restart the
        /// stream.
        /// </summary>
        private Boolean previewStarted = false;
        private Boolean cap = false;


        /// <summary>
        /// Holds the analysis settings (radius bounds divided by fact, quality bounds, fact) and
        /// does the scoring and iris finding for both capture paths.
        /// </summary>
        private Iriss irisobj = new Iriss();
        /// <summary>
        /// Downscale divisor applied before analysis; 1 keeps full size. With 2, a 640x480 frame is
        /// analysed at 320x240, and the default pupil bounds 20..50 reach irisobj as 10..25.
        /// </summary>
        private int fact = 1;
        private int index = -1;
        /// <summary>
        /// init and preview record that the device is initialised and the stream is running; the
        /// public methods check these flags rather than asking the device.
        /// </summary>
        private Boolean init = false;
        private Boolean preview = false;
        /// <summary>
        /// Eye side passed to StartAutoCapture; it is written into the ISO record as its position
        /// byte.
        /// </summary>
        private int IrisPosition = -1;
        /// <summary>
        /// Capture kind passed to StartAutoCapture; StopAutoCapture resets it to -1, which matches
        /// no kind.
        /// </summary>
        private int CapKind = -1;

        /// <summary>
        /// Clone of the latest frame, handed from newframe on the callback thread to pCheck on the
        /// worker thread; the worker sets it back to null once it is done.
        /// </summary>
        private Bitmap pbmp;
        private Boolean stopPreviewOnCapture = false;

        /// <summary>
        /// Output file for the native J2K encoder in pCheck; the encoded bytes are read back from
        /// it, and then it is deleted.
        /// </summary>
        string tempPath;




        /// <summary>
        /// Handshake between newframe and pCheck: while next is true newframe may hand over a
        /// frame, which clears next and sets nextth; nextth true tells the worker a frame is
        /// waiting, and the worker sets next again after each pass.
        /// </summary>
        private Boolean next = true;
        private Boolean nextth = false;

        /// <summary>
        /// Native frame callback signature: a pointer to the frame bytes and their length.
        /// </summary>
        public delegate void CallbackDelegate(IntPtr c, int lBufferLen);

        /// <summary>
        /// Kept in a field so the delegate given to setCallback stays reachable for as long as this
        /// object does; a delegate collected while native code still calls it would fail.
        /// </summary>
        private CallbackDelegate oncall;

        /// <summary>
        /// Guard so that StartAutoCapture starts only one worker; StopAutoCapture, StopPreview and
        /// InitializeDevice clear it, so the next start spawns a fresh worker.
        /// </summary>
        private Boolean isAutocaptureStart = false;

        /// <summary>
        /// The latest worker thread; an older pCheck leaves its loop once this field no longer
        /// refers to its own thread.
        /// </summary>
        private Thread captureThread;

        /// <summary>
        /// Held by pCheck for its whole run, so a newly started worker waits until the previous one
        /// has returned.
        /// </summary>
        private readonly object captureLock = new object();

        /// <summary>
        /// Handle returned by BISL_Initialize_Device and passed to every later native call.
        /// </summary>
        public uint device_handler;

        #endregion


        #region id_img
        /// <summary>
        /// Native J2K encoder: the callers pass packed 32-bit pixels, the output path as str1 and
        /// the compression setting as text, and then read the encoded file back from that path.
        /// </summary>
        [DllImport("libPelderioApiDll.dll")]
        static extern int ImageToJ2k(IntPtr c, string str, string str1,string cmp,int width,int height,int depth);

         [DllImport("libPelderioApiDll.dll")]
        static extern IntPtr CirIris(byte[] sendtoC, int width, int height);
        #endregion

        /// <summary>
        /// Registers the delegate that the native side calls with each raw frame.
        /// </summary>
        [DllImport("EconAPIWrapper.dll")]
        public static extern void setCallback(CallbackDelegate cb);


        #region EconAPI

        /// <summary>
        /// Drives all the physical connection and lets the computer aware that the device is connected.
        /// </summary>
        /// <returns>The function returns 0 or a negative integer as defined bellow</returns>
        /// <code> 0 Device is connected</code>
        /// <code> -1 Device is not connected</code> 
        [DllImport("EconAPIWrapper.dll")]
        public static extern int BISL_Is_Device_Connected();

        /// <summary>
        /// Initializes the device
        /// </summary>
        /// <returns>The function returns 0 or any positive integer as the device_handler which is required across all the other functions for streaming activities. 
        /// The first handler will be 256 but will later change to some large number.</returns>
        [DllImport("EconAPIWrapper.dll")]
        public static extern uint BISL_Initialize_Device();

        /// <summary>
        /// Deinitializes the device
        /// </summary>
        /// <param name="device_handler">The unique number aquired during sucsessfull initialisation at firsrt place.</param>
        /// <returns>0 if successful.</returns>
        [DllImport("EconAPIWrapper.dll")]
        public static extern int BISL_Deinitialize_Device(uint device_handler);

        /// <summary>
        /// Starts the camera preview mode.
        /// </summary>
        /// <param name="device_handler">The unique number aquired during sucsessfull initialisation at firsrt place.</param>
        /// <returns></returns>
        [DllImport("EconAPIWrapper.dll")]
        public static extern int BISL_Start_Preview(uint device_handler);

        /// <summary>
        /// Configures the IR LEDs
        /// </summary>
        /// <param name="device_handler">The unique number aquired during sucsessfull initialisation at firsrt place</param>
        /// <param name="ONOFF">A value of 1 Turn ON the IR LEDs and 0 Turns it OFF. This value along with duty cyclecan 
        /// be used to control the contrast of the image as we change it from very bright to naturally bright</param>
        /// <param name="Freq">PWM Frequency in Hz (Currently not used)</param>
        /// <param name="duty_Cycle">This a percentage change in the PWM duty cycle used to set the power to the IR LED.
        /// The highest value is 100</param>
        /// <returns></returns>
        [DllImport("EconAPIWrapper.dll")]
        public static extern int BISL_Set_IRLED(uint device_handler, int ONOFF, int Freq, int duty_Cycle);

        /// <summary>
        /// Stops the camera from sending
        /// </summary>
        /// <param name="device_handler"></param>
        /// <returns></returns>
        [DllImport("EconAPIWrapper.dll")]
        public static extern int BISL_Stop_Preview(uint device_handler);

        /// <summary>
        /// FrameRecieve receives preview frames, captureCompletedImage the finished image, and
        /// CaptureCompletedIso the record bytes; all three are raised on the callback or worker
        /// thread, not on a UI thread.
        /// </summary>
        public event OnFrameRecieve FrameRecieve;
        public event OnCaptureCompletedImage captureCompletedImage;
        public event OnCaptureCompletedISO CaptureCompletedIso;
        #endregion


        /// <summary>
        /// Native frame callback, run on the native side's thread. It copies the raw buffer into
        /// managed memory, converts it to RGB assuming 640x480, wraps the result in a bitmap and
        /// passes that bitmap to newframe.
        /// </summary>
        public void oncallback(IntPtr c, int val)
        {

            Byte[] YUVData = new Byte[val];
            


                  
           // The buffer is copied out before the method returns, since the pointer belongs to the
           // native side. The converter reads 640*480*2 = 614400 bytes, two per pixel, so val must
           // be at least that.
           Marshal.Copy(c, YUVData, 0, val);
           int width =640, height = 480;
           int bpp = 3;


           // Three bytes per pixel: 640*480*3 = 921600.
           byte[] RGBData = new byte[width * height *bpp];

            YUV2RGBManaged(YUVData, RGBData, width, height);


            Bitmap curBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            BitmapData curBitmapData = curBitmap.LockBits(new Rectangle(0, 0, curBitmap.Width, curBitmap.Height),
               ImageLockMode.ReadWrite,
                curBitmap.PixelFormat);

            IntPtr ptrDst = curBitmapData.Scan0;

            // A single block copy works here because each row is 640*3 = 1920 bytes, already a
            // multiple of 4, so the bitmap stride adds no padding.
            Marshal.Copy(RGBData, 0, ptrDst, width * height* bpp);

            curBitmap.UnlockBits(curBitmapData);



            newframe(curBitmap);
            // The bitmap is disposed as soon as newframe returns, which is why newframe works only
            // on clones.
            curBitmap.Dispose();
        }
        
        

        /// <summary>
        /// Clamps a value to the byte range: -7 gives 0, 300 gives 255, and 128 stays 128.
        /// </summary>
        public static int CLIP(int x)
        {
            int ret=x;
            if (x < 0) ret = 0;
            if (x > 255) ret = 255;
            return ret;
        }

        /// <summary>
        /// Reads four bytes per pixel pair in the order Y0, U, Y1, V and writes two 3-byte pixels.
        /// Each chroma term is a fixed-point product shifted right by 14 (division by 16384,
        /// rounding down). Their average is added to both lumas, and the same value goes to all
        /// three channels, so the output is grey. Example: Y0=100, U=128, V=160 gives B=0,
        /// R=735584&gt;&gt;14=44, G=-374336&gt;&gt;14=-23, gray=7, and pixel 107,107,107.
        /// </summary>
        private static void YUV2RGBManaged(Byte[] YUVData, Byte[] RGBData, int width, int height)
        {
            int Y0, Y1, U, V;
            int B, G, R;
            int gray;

            int i = 0, j = 0, k = 0;
            // Runs once per row; j and k are never reset, so rows are read and written back to
            // back.
            while ((--height) >= 0)
            {
                // The test i+1 < width stops at the last full pair, so for an odd width the last
                // column is not written.
                for (i = 0; i+1 < width; i = i + 2)
                {
                    Y0 = YUVData[j];
                    U = YUVData[j + 1];
                    Y1 = YUVData[j + 2];
                    V = YUVData[j + 3];

                    B = (29049 * (U - 128)) >> 14;
                    G = (-5636 * (U - 128) - 11698 * (V - 128)) >> 14;
                    R = (22987 * (V - 128)) >> 14;
                    gray = (int)((R + G + B) / 3.0);


                    RGBData[k] = (byte)CLIP(YUVData[j] + gray);
                    k++;
                    RGBData[k] = (byte)CLIP(YUVData[j] + gray);
                    k++;
                    RGBData[k] = (byte)CLIP(YUVData[j] + gray);
                    k++;
                    RGBData[k] = (byte)CLIP(YUVData[j + 2] + gray);
                    k++;
                    RGBData[k] = (byte)CLIP(YUVData[j + 2] + gray);
                    k++;
                    RGBData[k] = (byte)CLIP(YUVData[j + 2] + gray);
                    k++;



                    j = j + 4;
                }
            }
        }

        /// <summary>
        /// Reads PATH and writes the same value back, so the process PATH ends up unchanged.
        /// </summary>
        public static void AddEnvironmentPaths()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", path);
        }

        /// <summary>
        /// Returns a fixed string without asking the device.
        /// </summary>
        public String getSDKVersion()
        {
            return "3.0";
        }
        #region Constructor

        


        /// <summary>
        /// Sets the temp output path, the default bounds and fact on irisobj, and creates the
        /// callback delegate; no native call is made until InitializeDevice.
        /// </summary>
        public PelderioEconSystem()
        {
            String temp = Path.GetTempPath();
            tempPath = temp + "\\ccc.jp2";
            
            setInnerRadius(20, 50);
            setOuterRadius(110, 200);
            setQualityScore(20, 6000);
            irisobj.fact = fact;
            // Turns off the Windows Forms cross-thread check for the whole process, so handlers of
            // this class's events, which run on the callback or worker thread, can touch controls
            // without that exception.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            oncall = new CallbackDelegate(oncallback);


        }


        #endregion



        #region methods

        /// <summary>
        /// Keeps the full-size bounds here and gives irisobj the bounds for the scaled frame, using
        /// integer division: with fact 3, 20 becomes 6 and 50 becomes 16.
        /// </summary>
        private void setInnerRadius(int min, int max)
        {
            pupilRadiusMin = min;
            pupilRadiusMax = max;
            irisobj.PupilMinR = min/fact;
            irisobj.PupilMaxR = max/fact;
        }

        private void setOuterRadius(int min, int max)
        {
            limbusRadiusMax = max;
            limbusRadiusMin = min;
            irisobj.LimbusMaxR = max/fact;
            irisobj.LimbusMinR = min/fact;

        }

        /// <summary>
        /// The quality bounds go to irisobj unchanged; unlike the radii, they are not divided by
        /// fact.
        /// </summary>
        private void setQualityScore(int min, int max)
        {
            minQuality = min;
            maxQuality = max;
            irisobj.minQuality = min;
            irisobj.maxQuality = max;

        }

        private Double getQualityScore()
        {
            return sharpness;
        }
        
       
        /// <summary>
        /// Returns a new two-element array [min, max] on each call, so callers can't alter the
        /// stored bounds through it.
        /// </summary>
        private Int32[] getInnerRadius()
        {
            Int32[] rangeInner = new Int32[2];
            rangeInner[0] = pupilRadiusMin;
            rangeInner[1] = pupilRadiusMax;
            return rangeInner;
        }

        private Int32[] getOuterRadius()
        {
            Int32[] outerInner = new Int32[2];
            outerInner[0] = limbusRadiusMin;
            outerInner[1] = limbusRadiusMax;
            return outerInner;

        }

        /// <summary>
        /// Only sets the flag, and only while preview runs; unlike StartAutoCapture it sets no kind
        /// or position and starts no worker.
        /// </summary>
        private Boolean startAutocapture()
        {
            Boolean isValue = false;
            if (preview)
            {
                startcapture = true;
                isValue = true;
            }
            return isValue;
        }

        /// <summary>
        /// Arms a capture. Position and kind must match the listed Constants values and preview
        /// must be running; otherwise the method returns false and changes nothing. It does not
        /// restart the timeout window, and any exception yields false.
        /// </summary>
        public Boolean StartAutoCapture(int kind, int position, Boolean StopPreview)
        {
            Boolean isValue = false;
            try
            {
                if (position == (int)Constants.RIGHT_SIDE || position == (int)Constants.LEFT_SIDE || position == (int)Constants.NOT_KNOWN)
                {

                    if (kind == (int)Constants.ACQ_SINGLE_ATTEMPT || kind == (int)Constants.ACQ_MULTIPLE_ATTEMPT ||  kind == (int) Constants.TICKET || kind== (int) Constants.ISOTYPE)
                    {
                        if (preview)
                        {

                            startcapture = true;
                            IrisPosition = position;
                            CapKind = kind;
                            stopPreviewOnCapture = StopPreview;
                            isValue = true;
                            // Only one worker thread is started; a later call while it runs just
                            // re-arms the capture parameters. A worker from before a stop leaves
                            // its loop, and the new one waits for it to end.
                            if (!isAutocaptureStart)
                            {
                                captureThread = new Thread(pCheck);
                                captureThread.Start();
                            }
                            isAutocaptureStart = true;

                        }

                    }

                }

            }
            catch (Exception e)
            {
                
            }
            return isValue;
        }

        /// <summary>
        /// Same checks and effects as the public overload, plus restarting the timeout window from
        /// now when captureTimeOut is positive; the length of the window comes from captureTimeOut.
        /// </summary>
        private Boolean StartAutoCapture(int kind, int position, Boolean StopPreview,int CaptureTime)
        {
            Boolean isValue = false;
            try
            {
                if (position == (int)Constants.RIGHT_SIDE || position == (int)Constants.LEFT_SIDE || position == (int)Constants.NOT_KNOWN)
                {

                    if (kind == (int)Constants.ACQ_SINGLE_ATTEMPT || kind == (int)Constants.ACQ_MULTIPLE_ATTEMPT || kind == (int)Constants.TICKET || kind == (int)Constants.ISOTYPE)
                    {
                        if (preview)
                        {

                            startcapture = true;
                            IrisPosition = position;
                            CapKind = kind;
                            stopPreviewOnCapture = StopPreview;
                            isValue = true;
                            if (captureTimeOut > 0)
                            {
                                captureStart= DateTime.Now;
                                stop = captureStart.AddMilliseconds(captureTimeOut);
                            }

                            if (!isAutocaptureStart)
                            {
                                captureThread = new Thread(pCheck);
                                captureThread.Start();
                            }
                            isAutocaptureStart = true;

                        }

                    }

                }

            }
            catch (Exception e)
            {

            }
            return isValue;
        }

        /// <summary>
        /// Needs the device to report itself connected; otherwise it returns false and leaves the
        /// timeout alone. During preview, a positive value restarts the window, so with 5000
        /// newframe stops preview at the first frame more than 5 s after this call. Zero or less
        /// disables the timeout.
        /// </summary>
        public Boolean SetCaptureTimeOut(int timeout)
        {
            if (isDeviceConnected())
            {
                captureTimeOut = timeout;

                if (preview)
                {
                    if (captureTimeOut > 0)
                    {
                        captureStart = DateTime.Now;
                        stop = captureStart.AddMilliseconds(captureTimeOut);
                    }

                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Only clears flags: it neither waits for nor interrupts the worker, which leaves its loop
        /// when it next reads startcapture. Always returns true.
        /// </summary>
        public Boolean StopAutoCapture()
        {
            Boolean isStop = false;
            startcapture = false;
            CapKind = -1;
            isStop = true;
            isAutocaptureStart = false;
            return isStop;

        }

        /// <summary>
        /// True only when the native call returns 0; any other value, or an exception from the call
        /// such as the DLL failing to load, gives false.
        /// </summary>
        public Boolean isDeviceConnected()
        {
            try
            {
                int ret;
                ret = BISL_Is_Device_Connected();
                if (ret == 0)
                    return true;

            }
            catch (Exception e)
            {
                
            }

            return false;
        }

        /// <summary>
        /// The first call with a connected device initialises it and stores the handle. Later calls
        /// touch no device and only reset ChCount to 1 and the worker guard. Returns false when the
        /// device is not connected, and exceptions propagate to the caller.
        /// </summary>
        public Boolean InitializeDevice()
        {
            Boolean isValue = false;
            try
            {
                if (!init)
                {
                    int ret;
                    ret = BISL_Is_Device_Connected();
                    if (ret == 0)
                    {
                        //do init
                        device_handler = BISL_Initialize_Device();
                        init = true;
                        isValue = true;
                        // A value of 1 makes newframe skip the first nine frames before it
                        // examines any.
                        ChCount = 1;
                        isAutocaptureStart = false;
                    }
                }
                else
                {
                    ChCount = 1;
                    isAutocaptureStart = false;
                    isValue = true;
                }

            }
            catch (Exception e)
            {
                throw  e;    
            }
            return isValue;
        }

        /// <summary>
        /// Runs on the callback thread for each converted frame. It stops preview once the timeout
        /// has passed and skips frames while ChCount counts up. Otherwise it raises FrameRecieve
        /// with a clone and, when a capture is armed and the worker is free, hands the worker a
        /// second clone through pbmp.
        /// </summary>
        private void newframe(Bitmap OriginalBMP)
        {
            if (preview)
            {

                DateTime now = DateTime.Now;
                // The timeout counts from captureStart, set when preview starts or the timeout is
                // set, so preview ends captureTimeOut after it; with captureTimeOut <= 0 it never
                // times out.
                if ((now - captureStart).TotalMilliseconds > captureTimeOut && captureTimeOut > 0)
                {
                    // Example: with captureTimeOut 3000, the first frame arriving more than 3000
                    // ms after captureStart lands here. Setting ChCount to 0 lets frames be
                    // examined at once after a restart.
                    StopPreview();
                    StopAutoCapture();
                    ChCount = 0;

                }
                else
                {
                    if (preview)
                    {
                        try
                        {


                            if (ChCount == 0)
                            {

                                // Cloned because oncallback disposes OriginalBMP as soon as this
                                // method returns.
                                Bitmap frame = (Bitmap)OriginalBMP.Clone();
                                if (ChCount == 0)
                                {

                                    if (frame != null)
                                    {

                                        int[] result = new int[7];
                                        // Handlers get a quality value of 0 and seven zeros as the
                                        // result. The frame is disposed at the end of this branch,
                                        // so a handler that keeps the image must copy it.
                                        FrameRecieve?.Invoke(this, new NewFrameEventArgs(frame, 0, result));

                                    }

                                }


                                // A frame is handed over only while a capture is armed and the
                                // worker has released the previous one. next stays false until
                                // pCheck sets it again, so the frames in between only reach
                                // FrameRecieve.
                                if (startcapture && next)
                                {
                                    if (frame != null)
                                    {

                                        // A separate clone is needed, since frame itself is
                                        // disposed below.
                                        pbmp = (Bitmap)frame.Clone();

                                        if (pbmp != null)
                                        {
                                            next = false;
                                            nextth = true;

                                         
                                        }


                                        next = false;

                                    }

                                }
                                frame.Dispose();


                            }
                            else
                            {
                                // Counts skipped frames; reaching 10 resets the counter to 0, so a
                                // value of 1 skips nine frames.
                                ChCount++;

                                if (!(ChCount<10))
                                    ChCount = 0; 
                            }

                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("newFrame : " + e.ToString());


                        }


                    }

                }
            }
        }

        /// <summary>
        /// Greys and scales the bitmap, then runs findIris with a fixed score argument. Returns the
        /// seven-element result, or seven zeros when any step throws.
        /// </summary>
        private int[] fromfile(Bitmap bmp)
        {

            int[] result = new int[7];
            try
            {
                Bitmap grey = irisobj.Grayscale(bmp);
                Bitmap scaled = ResizeBitmap(ref grey, grey.Width / fact, grey.Height / fact);
                result = irisobj.findIris(ref scaled, 0X3E8);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());

            }
            return result;



        }
       
        /// <summary>
        /// Worker loop started by StartAutoCapture; it polls nextth for as long as startcapture is
        /// set and no newer worker has been started, and does not sleep between polls. captureLock
        /// keeps a newer worker waiting until this one has ended.
        /// </summary>
        private void pCheck()
        {
            // A worker started while the previous one is still running blocks here until that one
            // exits.
            Monitor.Enter(captureLock);

            try
            {

                // The loop ends once the capture is disarmed or a newer worker has replaced
                // captureThread.
                while (startcapture && captureThread == Thread.CurrentThread)
                {

                    if (nextth)
                    {
                        // Cleared before the work starts and set again at the end of the pass.
                        nextth = false;

                        if (pbmp != null)
                        {

                            // Keeps the full frame. Analysis runs on a copy scaled by fact, so
                            // when fact is not 1 the result coordinates belong to the scaled size.
                            Bitmap OriginalBMP = pbmp;
                            Bitmap scaled =ResizeBitmap(ref pbmp, pbmp.Width/fact, pbmp.Height/fact);
                            // The score is handed to findIris as its second argument.
                            int sharp = irisobj.getScore(ref scaled);
                           
                            int width = OriginalBMP.Width;
                            int height = OriginalBMP.Height;



                            int[] result = new int[7];


                            System.Console.WriteLine(sharp);


                            if (startcapture)
                            {
                                
                                // As the result is used below: [0] is the pupil radius, [1] and
                                // [2] the pupil centre, [3] the iris radius, and [4] and [5] the
                                // iris centre.
                                result = irisobj.findIris(ref scaled, sharp);
                                
                            



                                //iris center and radius
                                int irisX = (result[4]);
                                int irisY = (result[5]);
                                int irisRadius = (result[3]);

                                //add padding to radius for pupil
                                //padding ratio =  60% left&right 20% top&down  
                                int marginX =(int) (0.6 * irisRadius);
                                int marginY = (int) (0.2 * irisRadius);
                                // Example: an iris at (320, 240) with radius 120 gives margins of
                                // 72 and 24 and a zone of 128..512 by 96..384, which lies inside a
                                // 640x480 frame. With the centre at x=180 the left edge is -12, so
                                // TICKET and ISOTYPE skip the frame.
                                int zoneLeft = irisX - irisRadius - marginX;
                                int zoneTop = irisY - irisRadius - marginY;
                                int zoneRight = irisX + irisRadius + marginX;
                                int zoneBottom = irisY + irisRadius + marginY;



                                // findIris's result[3] is treated as the iris radius; anything under
                                // 100 pixels is dropped and the next sampled frame is tried.
                                if (result[3] >= 100)//100 is the minimum iris radius
                                {

                                    // Any accepted radius, even one whose zone check later fails,
                                    // makes newframe skip the next nine frames.
                                    ChCount = 1;

                                        // Copied now because StopAutoCapture below resets CapKind
                                        // to -1 before the event is raised.
                                        int kind = CapKind;
                                        if (CapKind == (int)Constants.ACQ_SINGLE_ATTEMPT || CapKind == (int)Constants.ACQ_MULTIPLE_ATTEMPT)
                                        {

                                            if (stopPreviewOnCapture)
                                                StopPreview();

                                            // Clears startcapture, so the loop exits after this
                                            // pass and later frames are not handed over.
                                            StopAutoCapture();

                                                pbmp = null;

                                            if (OriginalBMP != null)
                                            { ChCount = 1;

                                                pbmp = null;

                                                // Raised on the worker thread with the unscaled
                                                // frame.
                                                captureCompletedImage(this, new IrisEventArg(result, OriginalBMP,
                                                  kind));


                                            }

                                            next = true;


                                    }

                                        else if (CapKind == (int)Constants.TICKET&& (zoneLeft>0 && zoneTop>0 && zoneRight<width && zoneBottom<height))
                                    {
                                        ChCount = 1;
                                        if (stopPreviewOnCapture)
                                            StopPreview();

                                        StopAutoCapture();
                                        // getK3Image takes the iris centre and radius, then the
                                        // pupil centre and a pupil radius enlarged by 5 pixels.
                                        Bitmap k3Image = getK3Image(OriginalBMP,
                                           result[4], result[5], result[3], result[1], result[2], result[0]+5);
                                            pbmp = null;

                                        if (k3Image != null)
                                        {


                                            captureCompletedImage(this, new IrisEventArg(result, k3Image,
                                                kind));


                                        }

                                            next = true;

                                            k3Image = null;
                                        

                                        }
                                        else if (CapKind == (int)Constants.ISOTYPE&& (zoneLeft > 0 && zoneTop > 0 && zoneRight < width && zoneBottom < height))
                                        {
                                            // Same zone rule as TICKET; here the result becomes an
                                            // ISO record as well as an image.
                                            ChCount = 1;
                                            if (stopPreviewOnCapture)
                                                StopPreview();
                                            StopAutoCapture();
                                             Bitmap k7Image = getK7Image(OriginalBMP,
                                                result[4], result[5], result[3], result[1], result[2], result[0] + 5);


                                            if (k7Image != null)
                                            {

                                                int[] pixels = BmpToArrayK7(k7Image);
                                                // Four bytes per packed pixel; the unmanaged buffer
                                                // is freed after the compression loop.
                                                int size = Marshal.SizeOf(pixels[0]) *
                                                           pixels.Length;

                                                IntPtr pixelBuffer = Marshal.AllocHGlobal(size);

                                                byte[] j2k = null;

                                               

                                                try
                                                {
                                                    Marshal.Copy(pixels, 0, pixelBuffer, (pixels.Length));
                                                }
                                                catch(Exception e)
                                                {
                                                    System.Console.WriteLine(e.ToString());
                                                }
                                                // Compression starts at 180 and rises by 10 per pass
                                                // until the file read back is at most 2490 bytes.
                                                // For example, if 180 gives 3100 bytes and 190 gives
                                                // 2400, two encodings run and the 2400-byte file is
                                                // used.
                                                int compression = 180;
                                                
                                                do
                                                {
                                                    ImageToJ2k(pixelBuffer, "a.bmp", tempPath, Convert.ToString(compression),k7Image.Width,k7Image.Height, 24);
                                                    j2k = File.ReadAllBytes(tempPath);
                                                    compression = compression + 10;
                                                }
                                     while (j2k.Length > 2490);



                                                // The temp file is removed only after the last
                                                // encoding has been read back.
                                                File.Delete(tempPath);
                                                Marshal.FreeHGlobal(pixelBuffer);


                                                // The loop leaves the encoded file at most 2490
                                                // bytes long.
                                                if (j2k.Length<= 2490)
                                                {
                                                    
                                                    //bmp encoded within sdk

                                                    byte[] isoRecord = toIIR_2011(j2k, 0, 0, 0, 0, 0,
                                                         0, k7Image.Height, k7Image.Width, 8, IrisPosition, 7);


                                                    // The record carries zeros for both circles, the
                                                    // image's own height and width, and IrisPosition as
                                                    // its position byte.
                                                    if (isoRecord != null)
                                                    {

                                                        ChCount = 1;
                                                            pbmp = null;

                                                        if (k7Image != null)
                                                        {


                                                            // The image event comes first, then the record
                                                            // event, both on the worker thread.
                                                            captureCompletedImage?.Invoke(this, new IrisEventArg(result, k7Image,
                                                                kind));
                                                            CaptureCompletedIso(this, isoRecord);
                                                        }
                                                                
                                                        }

                                                }

                                            }
                                              

                                            pbmp = null;
                                            

                                            next = true;



                                        }




                                        


                                        // Reached after every branch for an accepted radius,
                                        // including when neither zone check passed, so that the
                                        // next frame can be handed over while the capture stays
                                        // armed.
                                        pbmp = null;

                                         
                                         
                                        next = true;
                                }

                                else
                                {
                                      
                                        // A radius below 100 drops the frame and lets newframe
                                        // hand over the next one.
                                        next = true;
                                    pbmp = null;
                                        
                                }

                            }
                            else
                            {
                                
                                    // startcapture was cleared between the loop check and this
                                    // point; the handoff is released.
                                    next =true;
                            }

                        }

                        // Both flags are set after each pass. next lets newframe hand over another
                        // frame, and nextth makes the loop enter this branch again at once; with
                        // pbmp still null, such a pass only resets the two flags.
                        next = true;
                        nextth = true;

                 }

                 }

               
                

                // Runs once the loop has ended, forcing a collection of the bitmaps this worker
                // dropped.
                System.GC.Collect();



            }
            catch(PelderioException bx)
            {
                throw bx;
            }
            catch (Exception e)
            {
                // Any other exception ends the loop; next is set so frames can be handed over
                // again.
                next = true;
                // A worker that fails frees the guard, so the next start spawns a new one.
                if (captureThread == Thread.CurrentThread)
                    isAutocaptureStart = false;
            }
            next = true;
            Monitor.Exit(captureLock);

        }

        /// <summary>
        /// Checks a single frame another way: it greys the frame in place, scores it and locates
        /// the iris, and accepts it only when both radii fall within the stored bounds. With the
        /// defaults, pupil 35 and iris 150 pass, while iris 100, enough for pCheck, fails. Rejected
        /// frames and disarmed captures go to FrameRecieve with the grey frame, score and result.
        /// Always returns true.
        /// </summary>
        private Boolean checkAutoCapture(Bitmap bmp)
        {

            

            try
            {

                // grayscale returns the same bitmap it was given, now grey, or null when drawing
                // throws.
                kbitmap = grayscale(ref bmp);
                if (kbitmap != null)
                {
                    Bitmap scaled =
                        ResizeBitmap(ref kbitmap, kbitmap.Width / fact, kbitmap.Height / fact);
                    int sharp = irisobj.getScore(ref scaled);
                   
                    int width = kbitmap.Width;
                    int height = kbitmap.Height;

                    int[] result = new int[7];


                    if (startcapture)
                    {
                       
                        result = irisobj.findIris(ref scaled, sharp);
                        
                    System.Console.WriteLine("lr"+result[3]);

                        
                        //iris center and radius
                        int irisX = (result[4]);
                        int irisY = (result[5]);
                        int irisRadius = (result[3]);

                        //add padding to radius for pupil
                        //padding ratio =  60% left&right 20% top&down
                        int marginX = (int)(0.6 * irisRadius);
                        int marginY = (int)(0.2 * irisRadius);
                        int zoneLeft = irisX - irisRadius - marginX;
                        int zoneTop = irisY - irisRadius - marginY;
                        int zoneRight = irisX + irisRadius + marginX;
                        int zoneBottom = irisY + irisRadius + marginY;
                        if (result[0] >= pupilRadiusMin && result[0] <= pupilRadiusMax)
                        {
                            if (result[3] >= limbusRadiusMin && result[3] <= limbusRadiusMax)
                            {

                                if (CapKind == (int)Constants.ACQ_SINGLE_ATTEMPT ||
                                    CapKind == (int)Constants.ACQ_MULTIPLE_ATTEMPT)
                                {
                                    ChCount = 1;
                                    if (stopPreviewOnCapture)
                                        StopPreview();

                                    StopAutoCapture();
                                    next = true;
                                    captureCompletedImage(this, new IrisEventArg(result, kbitmap,
                                        CapKind));
                                    next = true;

                                }

                                else if (CapKind == (int)Constants.TICKET && (zoneLeft > 0 && zoneTop > 0 && zoneRight < width && zoneBottom < height))
                                {
                                    ChCount = 1;
                                    if (stopPreviewOnCapture)
                                        StopPreview();

                                    StopAutoCapture();

                                    // Unlike pCheck, this passes the pupil radius without the
                                    // extra 5 pixels.
                                    Bitmap k3Image = getK3Image(kbitmap, result[4], result[5], result[3], result[1], result[2],result[0]);
                                    next = true;
                                    captureCompletedImage(this, new IrisEventArg(result, k3Image, CapKind));

                                }
                                else if (CapKind == (int)Constants.ISOTYPE && (zoneLeft > 0 && zoneTop > 0 && zoneRight < width && zoneBottom < height))
                                {
                                    // In this branch, preview and capture are stopped only after a
                                    // record has been built, so on failure the capture stays
                                    // armed.
                                    ChCount = 1;

                                    Bitmap k7Image = getK7Image(kbitmap, result[4], result[5], result[3], result[1], result[2], result[0]);


                                    if (k7Image != null)
                                    {

                                        int[] pixels = BmpToArrayK7(k7Image);
                                        int size = Marshal.SizeOf(pixels[0]) *
                                                        pixels.Length;

                                        IntPtr pixelBuffer = Marshal.AllocHGlobal(size);

                                        byte[] j2k = null;



                                        try
                                        {
                                            Marshal.Copy(pixels, 0, pixelBuffer, (pixels.Length));
                                        }
                                        catch (Exception e)
                                        {
                                            System.Console.WriteLine(e.ToString());
                                        }
                                        int compression = 180;

                                        do
                                        {
                                            // A relative path, so the file lands in the process's
                                            // current directory rather than at tempPath.
                                            ImageToJ2k(pixelBuffer, "a.bmp", "ccc.jp2", Convert.ToString(compression), k7Image.Width, k7Image.Height, 24);
                                            j2k = File.ReadAllBytes("ccc.jp2");
                                            compression = compression + 10;
                                        }
                                        while (j2k.Length > 2490);



                                        File.Delete("ccc.jp2");

                                        // Needs the size strictly below 2490, so a file of exactly
                                        // 2490 bytes raises no event.
                                        if (j2k.Length < 2490)
                                        {
                                          //bmp encoded within sdk


                                            byte[] isoRecord = toIIR_2011(j2k, 0, 0, 0 , 0, 0,
                                                 0, k7Image.Height, k7Image.Width, 8, IrisPosition, 7);


                                            if (isoRecord != null)
                                            {
                                                if (stopPreviewOnCapture)
                                                    StopPreview();

                                                StopAutoCapture();
                                                next = true;

                                                captureCompletedImage(this, new IrisEventArg(result, k7Image, CapKind));
                                                CaptureCompletedIso(this, isoRecord);

                                            }

                                        }
                                    }

                                    

                                }



                            }
                            else
                            {
                                next = true;
                                // Iris radius outside the limbus bounds (110..200 by default): the
                                // frame is reported instead of captured.
                                FrameRecieve(this, new NewFrameEventArgs(kbitmap, sharp, result));
                            }



                        }
                        else
                        {
                            next = true;
                            // Pupil radius outside its bounds: the frame is reported instead of
                            // captured.
                            FrameRecieve(this, new NewFrameEventArgs(kbitmap, sharp, result));
                        }

                    }

                    else
                    {
                        next = true;
                        // No capture armed, so the frame is only reported.
                        FrameRecieve(this, new NewFrameEventArgs(kbitmap, sharp, result));
                    }



                }
            }
            catch (Exception e)
            {
                next = true;
            }
            next = true;

            return true;
        }

        /// <summary>
        /// Needs InitializeDevice first, and returns false while preview is already running. The
        /// first successful start registers oncall before starting the stream; later starts only
        /// restart the stream. A positive timeout starts its window now, and any other value
        /// becomes -1. Returns false on a nonzero native result or an exception.
        /// </summary>
        public Boolean StartPreview()
        {
            Boolean isValue = false;
            try
            {
                if (init)
                {
                    if (!preview)
                    {
                        // previewStarted records that the callback was registered once; later
                        // starts only start the native stream again, which StopPreview stopped.
                        if (!previewStarted)
                        {
                            setCallback(oncall); 
                            int ret = BISL_Start_Preview(device_handler);
                            if (ret == 0)
                            {
                                preview = true;
                                isValue = true;
                                previewStarted = true;
                            }
                        }
                        else if (BISL_Start_Preview(device_handler) == 0)
                        {
                            preview = true;
                            isValue = true;
                        }
                        if (captureTimeOut > 0)
                        {
                            captureStart = DateTime.Now;
                            stop = captureStart.AddMilliseconds(captureTimeOut);
                        }
                        else
                            captureTimeOut = -1;
                    }

                }
                else
                {
                }

            }
            catch (Exception e)
            {
                
            }




            return isValue;
        }

        /// <summary>
        /// Draws the source into a new bitmap of the given size, which is 32bpp ARGB by default;
        /// the source is left unchanged despite ref. A zero width or height makes the Bitmap
        /// constructor throw, for example for a frame narrower than fact pixels.
        /// </summary>
        private Bitmap ResizeBitmap(ref Bitmap sourceBMP, int width, int height)
        {
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
                g.DrawImage(sourceBMP, 0, 0, width, height);
            return result;
        }
        /// <summary>
        /// Both branches clear startcapture, so stopping preview also stops the worker loop the
        /// next time it checks, and the next StartAutoCapture starts a new one.
        /// </summary>
        public Boolean StopPreview()
        {
            Boolean isValue = false;
            try
            {
                // The native stop is called only when the stream is running; either way the flags
                // end in the stopped state, and true is returned unless an exception occurs.
                if (isStartPreview())
                {
                    BISL_Stop_Preview(device_handler);
                    preview = false;
                    isValue = true;
                    previewStarted = true;
                    startcapture = false;
                }
                else
                {

                    isValue = true;
                    preview = false;
                    isValue = true;
                    previewStarted = true;
                    startcapture = false;

                }
                // Lets the next StartAutoCapture start a new worker; the old one exits on its own
                // because startcapture is now false.
                isAutocaptureStart = false;

            }
            catch (Exception e)
            {
                
            }
            return isValue;
        }

        /// <summary>
        /// Deinitialises the device and clears init, the preview flags and a running capture, so that
        /// InitializeDevice initialises it again; returns true then, and when the device was never
        /// initialised.
        /// </summary>
        public Boolean finalizeDevice()
        {
            Boolean isValue = false;
            if (isInitialize())
            {
                try
                {
                    BISL_Deinitialize_Device(device_handler);
                    init = false;
                    preview = false;
                    previewStarted = false;
                    startcapture = false;
                    isValue = true;


                }
                catch (Exception e)
                {
                    
                }
            }
            else
                isValue = true;

            return isValue;
        }

        /// <summary>
        /// Wraps the two centre-and-radius triples, p for the pupil and l for the limbus, into
        /// circle values and returns the result of irisobj.getMaskbit unchanged.
        /// </summary>
        public List<int> getMaskBit(Bitmap bmp, int px, int py, int pr, int lx, int ly, int lr)
        {
            circle pupil = new circle();
            pupil.x0 = px;
            pupil.y0 = py;
            pupil.radius = pr;

            circle limbus = new circle();
            limbus.x0 = lx;
            limbus.y0 = ly;
            limbus.radius = lr;

        

            
                return irisobj.getMaskbit(bmp, pupil, limbus);
            

        }

        #region extras
        private Boolean isInitialize()
        {
            return init;
        }

        private Boolean isStartPreview()
        {
            return preview;
        }

        private Boolean isStartAutoCapture()
        {
            return startcapture;
        }

        /// <summary>
        /// Stops any capture and forces full-size analysis by setting fact to 1 here and on
        /// irisobj; radius bounds already handed to irisobj are not recomputed.
        /// </summary>
        private Boolean setCapture()
        {
            StopAutoCapture();
            fact = 1;
            irisobj.fact = 1;
            irisobj.cap = true;
            cap = true;
            return true;
        }
        /// <summary>
        /// Draws the image onto itself through a colour matrix whose columns each give
        /// 0.3R+0.59G+0.11B, so all three channels get the same value; for example, (200,100,50)
        /// becomes about 124.5 on each. Changes and returns the caller's bitmap, or returns null if
        /// drawing throws, as Graphics.FromImage does for indexed formats.
        /// </summary>
        private Bitmap grayscale(ref Bitmap img)
        {
            try
            {
                Graphics g = Graphics.FromImage(img);

                //create the grayscale ColorMatrix
                ColorMatrix colorMatrix = new ColorMatrix(
                   new float[][]
              {
                 new float[] {.3f, .3f, .3f, 0, 0},
                 new float[] {.59f, .59f, .59f, 0, 0},
                 new float[] {.11f, .11f, .11f, 0, 0},
                 new float[] {0, 0, 0, 1, 0},
                 new float[] {0, 0, 0, 0, 1}
              });

                //create some image attributes
                ImageAttributes attributes = new ImageAttributes();

                //set the color matrix attribute
                attributes.SetColorMatrix(colorMatrix);

                //draw the image over itself
                //using the grayscale color matrix
                g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height),
                   0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attributes);

                return img;
            }
            catch (Exception e)
            {
                Console.WriteLine("Gray scale " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns a new grey 32bpp ARGB copy; the source is locked in that format, so GDI+
        /// converts other formats on read. Each pixel's three colour bytes are averaged with
        /// integer division, so 10, 20, 30 gives 20, and alpha is copied.
        /// </summary>
        public unsafe Bitmap processImage(Bitmap image)
        {
            Bitmap dstImage = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);

            BitmapData srcImageData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData dstImageData = dstImage.LockBits(new Rectangle(0, 0, dstImage.Width, dstImage.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            int sum = 0;
            byte* pSrc = (byte*)srcImageData.Scan0.ToPointer();
            byte* pDst = (byte*)dstImageData.Scan0.ToPointer();


            for (int y = 0; y < srcImageData.Height; y++)

            {

                for (int x = 0; x < srcImageData.Width; x++)

                {
                  

                        sum = (*pSrc + *(pSrc + 1) + *(pSrc + 2)) / 3;

                        *pDst = (byte)sum;

                        *(pDst + 1) = (byte)sum;

                        *(pDst + 2) = (byte)sum;

                        *(pDst + 3) = *(pSrc + 3);

                    
                    pSrc += 4;

                    pDst += 4;

                }



                // Skips row padding, which is zero for 32bpp rows. Both pointers use the source
                // stride because both bitmaps have the same size and format.
                pSrc += (srcImageData.Stride - srcImageData.Width * 4);

                pDst += (srcImageData.Stride - srcImageData.Width * 4);

            }



            dstImage.UnlockBits(dstImageData);

            image.UnlockBits(srcImageData);



            return dstImage;
        }



      
        /// <summary>
        /// Marks the pupil and iris circles and raises contrast by 15, then ExtBitmap finds the
        /// eyelids and produces the masked image. Returns null when that result is null or any step
        /// throws.
        /// </summary>
        private Bitmap getK7Image(Bitmap bmp,int ix,int iy,int ir,int px,int py,int pr)
        {
            try
            {


                circle pupil = new circle();
                pupil.x0 = px;
                pupil.y0 = py;
                pupil.radius = pr;

                circle iris = new circle();
                iris.x0 = ix;
                iris.y0 = iy;
                iris.radius = ir;

                Bitmap contrasted = ExtBitmap.Contrast(bmp, 15);
                Bitmap eyelids = ExtBitmap.Eyelids(contrasted);
                Bitmap masked =
    ExtBitmap.getEyelids(eyelids, pupil, iris, contrasted);

                if (masked != null)
                    return masked;

                return null;
                
            }
            catch(Exception e)
            {

            }
            return null;

        }
        /// <summary>
        /// Builds the two circles and returns the image from ExtBitmap.getK3, or null on a null
        /// result or an exception.
        /// </summary>
        private Bitmap getK3Image(Bitmap bmp, int ix, int iy, int ir, int px, int py, int pr)
        {

            try
            {
                circle pupil = new circle();
                pupil.x0 = px;
                pupil.y0 = py;
                pupil.radius = pr;

                circle iris = new circle();
                iris.x0 = ix;
                iris.y0 = iy;
                iris.radius = ir;

                Bitmap bitmap = ExtBitmap.getK3(pupil, iris, bmp);
                if (bitmap != null)
                    return bitmap;

                return null;
            }
            catch (Exception e)
            {

            }

            return null;

        }

        /// <summary>
        /// Reads the first byte of each 24bpp pixel, which is blue in the GDI+ byte order and
        /// equals the other two in a grey image, and packs it as an opaque grey int; 0x80 gives
        /// 0xFF808080. Rows are stored top to bottom with padding skipped.
        /// </summary>
        private static unsafe int[] BmpToArrayK7(Bitmap image) {
            int height = image.Height;
            int width = image.Width;
            int i = 0;
            int[] pixels = new int[image.Width * image.Height];

            BitmapData bitmapData = image.LockBits(
                new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* pb = (byte*)bitmapData.Scan0;
            // Padding at the end of each row: width 250 needs 750 bytes, the stride rounds up to
            // 752, so 2 bytes are skipped.
            int nOffset = bitmapData.Stride - (width) * (3);

            byte grey;
            for (int yy = 0; yy < height; yy++) {
                for (int xx = 0; xx < width; xx++) {
                    grey = *(pb);

                    pixels[i] = RGB2Color(grey, grey, grey);
                    i++;
                    pb += 3;
                }
                pb += nOffset;
            }
            image.UnlockBits(bitmapData);
            return pixels;
        }

        /// <summary>
        /// Packs the channels as 0xAARRGGBB with alpha 255; unchecked is needed because 0xff000000
        /// exceeds int.MaxValue. An input above 255 would spill into the next channel.
        /// </summary>
        private static int RGB2Color(int r, int g, int b)
        {
            return unchecked((int)0xff000000) | (r << 16) | (g << 8) | b;
        }

        #endregion


        #region IIR_GEN
        /// <summary>
        /// Builds a binary record in memory: header tags, two length fields, a timestamp from the
        /// local clock, fixed header bytes, the position and kindi bytes, the image width, height
        /// and depth, both circles, and finally the image length and bytes.
        /// </summary>
        private static byte[] toIIR_2011(byte[] data, int largecenx, int largecety, int largeradius, int smallcenx, int smallcety, int smallradius,
            int height, int width, int kind, int subtype, int kindi)
        {
            System.DateTime now = DateTime.Now;
            int yyyy = System.Convert.ToInt32(now.ToString("yyyy"));
            int MM = System.Convert.ToInt32(now.ToString("MM"));
            int dd = System.Convert.ToInt32(now.ToString("dd"));
            int HH = System.Convert.ToInt32(now.ToString("HH"));
            int mm = System.Convert.ToInt32(now.ToString("mm"));
            int ss = System.Convert.ToInt32(now.ToString("ss"));

            // The year in hex is padded to 4 digits and the month to 2, so hexTime is always an
            // even-length hex string that StringToByteArray can parse.
            string strYYYY = "0" + yyyy.ToString("X");
            string strMM = "0" + MM.ToString("X");
            // Day, hour, minute and second get a leading zero only when they are a single hex
            // digit: 9 becomes 09, while 28 becomes 1C.
            string strDD = dd.ToString("X");
            string strHH = HH.ToString("X");
            string strmm = mm.ToString("X");
            string strss = ss.ToString("X");
            if (strHH.Length == 1)
            {
                strHH = "0" + strHH;
            }
            if (strDD.Length == 1)
            {
                strDD = "0" + strDD;
            }
            if (strmm.Length == 1)
            {
                strmm = "0" + strmm;
            }
            if (strss.Length == 1)
            {
                strss = "0" + strss;
            }
            // Four year digits, five two-digit fields and ffff make 18 hex digits, which
            // StringToByteArray turns into 9 bytes.
            string hexTime = strYYYY + strMM + strDD + strHH + strmm + strss + "ffff";
            byte[] dateByte = StringToByteArray(hexTime);

            int imgsize = data.Length;
            // The total record length is the image size plus 68 bytes; the second length field
            // below is that total minus 16.
            int totalSize = (imgsize) + 64 + 4;
            MemoryStream outData = new MemoryStream();
            DataOutputStream stream = new DataOutputStream(new BinaryWriter(outData));

            stream.WriteBytes("IIR\0");
            stream.WriteBytes("020\0");

            stream.WriteInt(totalSize);

            stream.WriteShort((short)1);

            stream.WriteBytes((byte)0);

            stream.WriteBytes((byte)1);

            int len = totalSize - 16;
            stream.WriteInt(len);
            //DateOnly 
            stream.Write(dateByte, 0, dateByte.Length);

            //HEADER


            stream.WriteBytes((byte)1);//version Major

            byte[] vmin = StringToByteArray("2863");
            stream.Write(vmin, 0, vmin.Length);

            byte[] extSpecV = StringToByteArray("0000");
            stream.Write(extSpecV, 0, extSpecV.Length);

            stream.WriteBytes((byte)0);//Header Extenstion

            stream.WriteBytes((byte)0);//global

            stream.WriteBytes((byte)1);//global

            stream.WriteBytes((byte)subtype);           //horizontal position

            stream.WriteBytes((byte)kindi);

            stream.WriteBytes((byte)10);//image format

            stream.WriteBytes((byte)0);

            stream.WriteShort((short)(width)); //image width


            stream.WriteShort((short)(height));

            stream.WriteBytes((byte)8);//depth of image

            stream.WriteShort((short)205);//cam

            stream.WriteShort((short)-1);//camV

            stream.WriteShort((short)-1);//cam
            
            //circle data

                    stream.WriteShort((short)smallcenx);
                    // Each coordinate is written for the small circle first and then the large
                    // one: the x pair, then the y pair, then the radius pair.
                    stream.WriteShort((short)largecenx);

                    stream.WriteShort((short)smallcety);
                    stream.WriteShort((short)largecety);

                    stream.WriteShort((short)smallradius);
                    stream.WriteShort((short)largeradius);

            //image data
            stream.WriteInt(imgsize);

            stream.Write(data, 0, data.Length);

            // Flushes the writer so every byte is in the MemoryStream before ToArray copies it
            // out.
            stream.Flush();
            byte[] record = outData.ToArray();


            return record;



        }
        /// <summary>
        /// Two hex digits per byte, so 1C09 gives 0x1C, 0x09; an odd length makes Substring throw
        /// on the final digit.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
        #endregion
        public String getVid()
        {
            return vendorId;
        }
        

        #endregion
        /// <summary>
        /// Keeps only the blue byte of each 24bpp pixel, one byte per pixel with row padding
        /// dropped.
        /// </summary>
        private unsafe Byte[] BitmapToByteArray(Bitmap image)
        {

            int height = image.Height;
            int width = image.Width;
            Byte[] pixels = new Byte[width * height];

            /*
            Works on 24-bit bitmaps, other formats need different pointer arithmetic
            */
            BitmapData bitmapData = image.LockBits(
                new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int bytCounter = 0;
            byte* pb = (byte*)bitmapData.Scan0;
            // Bytes of padding after each row of 3-byte pixels; zero when width*3 is a multiple of
            // 4, as for width 640.
            int nOffset = bitmapData.Stride - (width) * (3);

            for (int yy = 0; yy < height; yy++)
            {
                for (int xx = 0; xx < width; xx++)
                {
                    pixels[bytCounter] = (*pb);
                    bytCounter++;
                    pb += 3;
                }
                pb += nOffset;
            }
            image.UnlockBits(bitmapData);
            return pixels;


        }


        /// <summary>
        /// Forwards to the native call with the stored handle, so InitializeDevice must have run
        /// first; the native result is discarded.
        /// </summary>
        public void Set_IR_LED(int ONFF, int FREQ, int CYCLE)
        {
          BISL_Set_IRLED (device_handler, ONFF, FREQ,CYCLE);
        }



    }
}
