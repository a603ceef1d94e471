/*
 * Drives an iris camera through AForge DirectShow and turns its video frames into iris images and
 * compact iris records. isDeviceConnected picks a device by the vendor and product ids in its
 * moniker, and InitializeDevice opens it so that newframe receives every frame on the video
 * thread. While preview is on, newframe raises FrameRecieve with a grayscale copy, and during auto
 * capture it hands one frame at a time to the pCheck worker through pbmp and the next/nextth
 * flags. pCheck runs the native CirIris detector, gates frames by score, focus and position, and
 * raises the capture events, building JPEG 2000 data and a record through toIIR_2011. The calls
 * must come in order: InitializeDevice, StartPreview, StartAutoCapture, then StopAutoCapture or
 * StopPreview, and finally finalizeDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using AForge.Video;
using AForge.Video.DirectShow;
using AForge.Controls;
using System.ComponentModel;
using SearchLibrary;

namespace LanmeVio
{
    /// <summary>
    /// Holds one camera connection, the preview and capture flags, and at most one live capture
    /// worker. Several fields are read by the video thread and the worker thread without locks, so
    /// the order in which flags are set matters.
    /// </summary>
    public class Pelderio :IDisposable
    {
        #region ---Library DLLs----
        
        /// <summary>
        /// Native encoder that reads the packed pixel buffer c and writes a JPEG 2000 file to the
        /// path in str1, using a compression level passed as a decimal string. Its int return value
        /// is ignored, and callers read the result back from the file instead.
        /// </summary>
        [DllImport("libPelderioApiDll.dll", EntryPoint = "ImageToJ2k")]
        private static extern int ImageToJ2k(IntPtr c, string str, string str1, string cmp, int width, int height, int depth);

        /// <summary>
        /// Native circle detector. It takes one byte per pixel plus the image size and returns a
        /// pointer to at least seven ints, which callers copy into managed memory with
        /// Marshal.Copy.
        /// </summary>
        [DllImport("libPelderioApiDll.dll", EntryPoint = "CirIris")]
        private static extern IntPtr CirIris(byte[] sendtoC, int width, int height);

        /// <summary>
        /// Native quality measure. The image is the same one-byte-per-pixel buffer given to
        /// CirIris, and the circle arguments follow it.
        /// </summary>
        [DllImport("libPelderioApiDll.dll", EntryPoint = "BioQuality")]
        private static extern double BioQuality(byte[] sendtoC, int x0, int y0, int radius, int sradius);

        [DllImport("libPelderioApiDll.dll", EntryPoint = "internalEncodeImageToJ2K")]
        private static extern byte[] internalEncodeImageToJ2K(IntPtr pixel, int width, int height, string compression, ref int length);

        #endregion

        /// <summary>
        /// Raised from newframe on the video thread for each processed preview frame, with an
        /// all-zero result array.
        /// </summary>
        public event OnFrameRecieve FrameRecieve;
        /// <summary>
        /// Raised from the pCheck worker thread when a frame is accepted. Depending on the capture
        /// kind, it carries the full grayscale frame, a K3 crop or a scaled K7 image.
        /// </summary>
        public event OnCaptureCompletedImage captureCompletedImage;
        /// <summary>
        /// Raised from the worker thread with the bytes built by toIIR_2011, after any
        /// captureCompletedImage for the same frame.
        /// </summary>
        public event OnCaptureCompletedISO CaptureCompletedIso;
        /// <summary>
        /// Raised from the worker thread once newframe has flagged that the capture window ran out.
        /// </summary>
        public event OnCaptureTimeout CaptureTimeout;

        #region----static function------
        public static void AddEnvironmentPaths()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", path);
        }
        #endregion

        #region ---inner variable----
        /// <summary>
        /// Created by InitializeDevice from the chosen moniker, and stopped by finalizeDevice.
        /// </summary>
        VideoCaptureDevice VideoCaptureSource;
        /// <summary>
        /// The player that runs the video source. Dispose releases it.
        /// </summary>
        VideoSourcePlayer VideoSourcePlayer1 = new VideoSourcePlayer();
        /// <summary>
        /// Moniker of the device that last matched in isDeviceConnected. It stays null until a
        /// match is found, and finalizeDevice uses it to tell whether a device was opened.
        /// </summary>
        private string moniker;
        private string vendorId;
        private string str;
        /// <summary>
        /// Scale divisor between full-frame radii and the downscaled radii kept in irisobj. The
        /// radius setters divide by it, and checkAutoCapture shrinks frames by it.
        /// </summary>
        private int fact = 4;
        private int index = -1;
        /// <summary>
        /// Returned by getQualityScore. No code in this class assigns it.
        /// </summary>
        double sharpness;
        private bool init = false;
        private bool preview = false;
        /// <summary>
        /// Capture window in milliseconds. A value of zero or less means no timeout. The field is
        /// static, so every instance shares one value.
        /// </summary>
        private static int captureTimeOut = -1;
        private int pupilRadiusMin = 0;
        private int pupilRadiusMax = 0;
        private int limbusRadiusMin = 0;
        private int limbusRadiusMax = 0;
        /// <summary>
        /// While true, newframe offers frames to pCheck and the worker loop keeps running.
        /// StopAutoCapture and StopPreview clear it.
        /// </summary>
        private bool startcapture = false;
        private bool previewStarted = false;
        /// <summary>
        /// Set by newframe when the capture window has passed, and acted on by pCheck.
        /// </summary>
        private bool Timeout = false;
        private bool cap = false;
        private Iriss irisobj = new Iriss();

        private Bitmap kbitmap;

        /// <summary>
        /// Eye side given to the last StartAutoCapture. toIIR_2011 writes it into the record as the
        /// subtype byte.
        /// </summary>
        private int IrisPosition = -1;
        /// <summary>
        /// Capture kind chosen by StartAutoCapture. It selects the pCheck branch, and
        /// StopAutoCapture resets it to -1.
        /// </summary>
        private int CapKind = -1;
        private bool stopPreviewOnCapture = false;
        /// <summary>
        /// Frame-skip counter shared by all instances. Setting it to 1 makes newframe drop the next
        /// nine frames, and at 0 every frame is processed (see newframe).
        /// </summary>
        private static int ChCount = 0;
        private int minQuality = 0;
        private int maxQuality = 0;

        /// <summary>
        /// Handshake with the worker. next is true when pCheck is ready for a new frame, and nextth
        /// is true when a frame in pbmp is waiting to be examined.
        /// </summary>
        private bool next = true;
        private bool nextth = false;
        DateTime stop;
        DateTime captureStart;
        /// <summary>
        /// True once a pCheck thread has been started and not yet stopped. It keeps
        /// StartAutoCapture from starting a second worker.
        /// </summary>
        private bool isAutocaptureStart = false;
        private Thread captureThread;
        /// <summary>
        /// Held by a pCheck worker for its whole run, so a newer worker waits until the older one
        /// has left its loop.
        /// </summary>
        private readonly object captureLock = new object();
        /// <summary>
        /// Grayscale frame handed from newframe to pCheck. newframe owns a fresh clone, and pCheck
        /// drops the reference once it has used it.
        /// </summary>
        Bitmap pbmp = null;
        /// <summary>
        /// Counts frames with a score above 40 since the last start or capture. pCheck lowers its
        /// focus threshold as this count grows.
        /// </summary>
        int framecount=0;
        int skipframe=0;
        int count = 0;
        int contron = 0;
        bool disposed = false;
        /// <summary>
        /// Path of the JPEG 2000 file that each ISO encode in pCheck writes and then deletes. Every
        /// instance uses the same file name in the user temp folder.
        /// </summary>
        private string tempPath;
        #endregion
       

        #region----public function-------

        #region------Program Control----------
        
        public Pelderio()
        {
            // Builds the temporary encode path once per instance, before any capture can need it.
            tempPath = System.IO.Path.GetTempPath();
            tempPath += "\\ccc.jp2";
            // Full-frame defaults. With fact 4, irisobj gets pupil radii 20/4 = 5 to 50/4 = 12 and
            // limbus radii 110/4 = 27 to 200/4 = 50, using integer division.
            setInnerRadius(20, 50);
            setOuterRadius(110, 200);
            setQualityScore(180, 6000);
            irisobj.fact = fact;
            // Turns off the WinForms cross-thread check for the whole process, because events are
            // raised on the video and worker threads rather than the UI thread.
            Control.CheckForIllegalCrossThreadCalls = false;
        }
        private void setInnerRadius(int min, int max)
        {
            pupilRadiusMin = min;
            pupilRadiusMax = max;

            // Integer division rounds down, so for example min 22 gives 22/4 = 5, the same as min
            // 20.
            irisobj.PupilMinR = min/fact;
            irisobj.PupilMaxR = max/fact;
        }

        private void setOuterRadius(int min,int max)
        {
            limbusRadiusMax = max;
            limbusRadiusMin = min;
            // Full-resolution bounds stay in the fields, and their scaled copies go to irisobj for
            // the downscaled search.
            irisobj.LimbusMaxR = max/fact;
            irisobj.LimbusMinR = min/fact;
        }

        private void setQualityScore(int min, int max)
        {
            minQuality = min;
            maxQuality = max;

            // The same bounds are passed to irisobj, which keeps its own copy.
            irisobj.minQuality = min;
            irisobj.maxQuality = max;
        }
        private double getQualityScore()
        {
            return sharpness;
        }

        private int[] getInnerRadius()
        {
            // Returns a new array [min, max] on each call, so a caller can change it without
            // affecting the fields.
            int[] irradius = new int[2];

            irradius[0] = pupilRadiusMin;
            irradius[1] = pupilRadiusMax;
            return irradius;
        }

        private int[] getOuterRadius()
        {
            int[] orradius = new int[2];

            orradius[0] = limbusRadiusMin;
            orradius[1] = limbusRadiusMax;

            return orradius;
        }

        private bool startAutocapture()
        {
            // Unlike StartAutoCapture, this neither starts a worker nor sets the kind or the
            // timeout. It only arms newframe while preview is on.
            Timeout = false;
            framecount = 0;
            skipframe = 0;
            bool result = false;
            if (preview)
            {
                startcapture = true;
                result = true;
            }
            return result;
        }
        public bool StartAutoCapture(int kind,int position,bool StopPreview)
        {
            // The counters and the timeout flag are reset even when the call is then rejected and
            // returns false.
            framecount = 0;
            skipframe = 0;
            Timeout = false;
            bool result = false;
            try
            {
                // Returns false without changing state unless position is one of the three side
                // values, kind is one of the four capture kinds, and preview is running. Any
                // exception is also turned into false.
                if ((position == (int)Constants.RIGHT_SIDE || position == (int)Constants.LEFT_SIDE || position == (int)Constants.NOT_KNOWN)
                    && (kind == (int)Constants.ACQ_SINGLE_ATTEMPT || kind == (int)Constants.ACQ_MULTIPLE_ATTEMPT || kind == (int)Constants.TICKET || kind == (int)Constants.ISOTYPE))
                {
                    if (preview)
                    {
                        startcapture = true;
                        IrisPosition = position;
                        CapKind = kind;
                        stopPreviewOnCapture = StopPreview;
                        result = true;
                        // The timeout window starts again with the capture.
                        if (captureTimeOut > 0)
                        {
                            captureStart = System.DateTime.Now;
                            // Example: a timeout of 5000 gives stop five seconds after now.
                            // newframe measures against captureStart rather than stop.
                            stop = captureStart.AddMilliseconds(captureTimeOut);
                        }
                        // Only the first start after initialization or a stop spawns pCheck; an
                        // older worker then leaves its loop, and the new one waits for it to end.
                        // The thread is a foreground thread and keeps the process alive until
                        // capture stops.
                        if (!isAutocaptureStart)
                        {
                            captureThread = new Thread(new ThreadStart(pCheck));
                            captureThread.Start();
                        }
                        isAutocaptureStart = true;
                    }
                }
            }
            catch (Exception e) {}
                return result;
        }
        /// <summary>
        /// Same as the three-argument overload, except that CaptureTime first replaces the capture
        /// timeout.
        /// </summary>
        public bool StartAutoCapture(int kind, int position, bool StopPreview,int CaptureTime)
        {
            Timeout = false;
            framecount = 0;
            skipframe = 0;
            bool result = false;
            try
            {
                if ((position == (int)Constants.RIGHT_SIDE || position == (int)Constants.LEFT_SIDE || position == (int)Constants.NOT_KNOWN)
                    && (kind == (int)Constants.ACQ_SINGLE_ATTEMPT || kind == (int)Constants.ACQ_MULTIPLE_ATTEMPT || kind == (int)Constants.TICKET || kind == (int)Constants.ISOTYPE))
                {
                    if (preview)
                    {
                        startcapture = true;
                        IrisPosition = position;
                        CapKind = kind;
                        stopPreviewOnCapture = StopPreview;
                        result = true;
                        // The new window replaces the static value, so it applies to later starts
                        // and to other instances as well.
                        captureTimeOut = CaptureTime;
                        if (captureTimeOut > 0)
                        {
                            captureStart = System.DateTime.Now;
                            stop = captureStart.AddMilliseconds(captureTimeOut);
                        }
                        if (!isAutocaptureStart)
                        {
                            captureThread = new Thread(new ThreadStart(pCheck));
                            captureThread.Start();
                        }
                        isAutocaptureStart = true;
                    }
                }
            }
            catch (Exception e) { }
            return result;
        }

        public bool SetCaptureTimeOut(int timeout)
        {
            Timeout = false;
            // Re-scans the devices on each call, so the timeout is stored only while a matching
            // camera is present, and the call returns false otherwise.
            if (isDeviceConnected())
            {
                captureTimeOut = timeout;
                // When preview is running, the window restarts from now. Otherwise StartPreview or
                // StartAutoCapture starts it later.
                if (preview)
                {
                    if (captureTimeOut > 0)
                    {
                        captureStart = System.DateTime.Now;
                        stop = captureStart.AddMilliseconds(captureTimeOut);
                    }
                }
                return true;
            }
            return false;
        }

        public bool StopAutoCapture()
        {
            bool result = false;
                // Clearing startcapture stops newframe from offering frames and ends the pCheck
                // loop after its current pass.
                startcapture = false;
                
                CapKind = -1;
                result = true;
            // Lets the next StartAutoCapture start a new worker.
            isAutocaptureStart = false;
            return result;
        }

        #endregion



        #region-----deviceManagement------
        
        public bool isDeviceConnected()
        {

            try
            {
                // Enumerates the DirectShow video input devices on every call.
                FilterInfoCollection videodevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                FilterInfo device = null;
                if (videodevices.Count == 0)
                    return false;

                int count = 0;
                // Stops at the first device whose ids match. Later devices are not examined.
                for (int i = 0; i < videodevices.Count; i++)
                {
                    device = videodevices[i];
                    try
                    {
                        string str = device.MonikerString;
                        // Reads the id between "vid_" and the first "&", then the id between
                        // "pid_" and the next "&" in the rest of the string. For a moniker
                        // containing "vid_abcd&pid_1234&mi_00", vid is "abcd" and pid is "1234".
                        int start = str.IndexOf("vid_");
                        int end = str.IndexOf("&");
                        // If "vid_" or "&" is missing, Substring throws. The exception is logged
                        // and the loop moves on to the next device.
                        string vid = str.Substring(start + 4, (end - start) - 4);
                        str = str.Substring(end + 1);
                        start = str.IndexOf("pid_");
                        end = str.IndexOf("&");
                        string pid = str.Substring(start + 4, (end - start) - 4);
                        // The non-short-circuit | on bools gives the same result as ||, because
                        // every operand is a plain string comparison.
                        if ((vid == "1871" | vid == "18ec" | vid == "2863"))
                        {
                            if ((pid == "3399") | (pid == "3366") | (pid == "3266") | (pid == "3299") | (pid == "0d01"))
                            {
                                // Keeps the moniker and vendor id for InitializeDevice and getVid
                                // as a side effect of this query.
                                moniker = device.MonikerString;
                                vendorId = vid;
                                return true;
                            }
                        }
                        count++;
                    }
                    catch (Exception ep) { Console.WriteLine(ep.ToString()); }
                }
            }
            catch (Exception ee) {}
            return false;
            
        }

        public bool InitializeDevice()
        {
            bool result = false;
            try
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                // A second call on an open device does not reopen it. It only resets the frame
                // skip and the worker guard and returns true.
                if (!init)
                {
                    if (isDeviceConnected())
                    {
                        // Opens the device matched by the isDeviceConnected call just above, which
                        // set moniker.
                        VideoCaptureSource = new VideoCaptureDevice(moniker);
                        VideoSourcePlayer1.VideoSource = VideoCaptureSource;
                        VideoSourcePlayer1.Start();
                        // Frames reach newframe from here on, but it does nothing with them until
                        // StartPreview sets preview.
                        VideoCaptureSource.NewFrame += new NewFrameEventHandler(newframe);
                        init = true;
                        result = true;
                        // Makes newframe drop the first nine frames after opening.
                        ChCount = 1;
                        isAutocaptureStart = false;
                    }
                }
                else
                {
                    ChCount = 1;
                    isAutocaptureStart = false;
                    result = true;
                }
            
        }
            catch (Exception e1) 
            {
                // Unlike the other public methods, this passes exceptions on to the caller instead
                // of returning false.
                throw e1;
            }
           return result;

        }

        #endregion

        #region----datamanagement----------
        private void newframe(Object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            if (preview)
            {
                DateTime now = System.DateTime.Now;
                // The timeout test runs first, so once the window has passed, no frame is shown or
                // handed on. pCheck acts on Timeout only while auto capture is running.
                if ((now - captureStart).TotalMilliseconds > captureTimeOut && captureTimeOut > 0)
                {
                    Timeout = true;
                }
                else
                {
                    if (preview)
                    {
                        try
                        {
                            // Skip gate. Starting from 1, the counter climbs by one per frame and
                            // is reset to 0 on the ninth frame, so frames 1 to 9 are dropped and
                            // frame 10 is processed. From then on every frame is processed until
                            // ChCount is set again.
                            if (ChCount == 0)
                            {
                                // Clones the frame so this handler owns the copy that it disposes
                                // below.
                                Bitmap frame = (Bitmap)eventArgs.Frame.Clone();
                                Bitmap grey = irisobj.Grayscale(frame);
                                if (ChCount == 0)
                                {
                                    if (frame != null)
                                        if (grey != null)
                                        {
                                            // Preview frames carry a zero result, because no
                                            // detection runs on this thread.
                                            int[] result = { 0, 0, 0, 0, 0, 0, 0 };
                                            FrameRecieve?.Invoke(this, new NewFrameEventArgs(grey, 0, result));
                                        }
                                }
                               
                                // Hands off a frame only when the worker has signalled it is free.
                                // Clearing next stops the following frames from overwriting pbmp
                                // until pCheck sets it again.
                                if (startcapture && next)
                                {
                                    if (frame != null)
                                       {
                                       // grey is disposed at the end of this handler, so the
                                       // worker gets its own clone.
                                       pbmp = (Bitmap)grey.Clone();
                                       if (pbmp != null)
                                           {
                                            next = false;
                                            nextth = true;
                                            }
                                        next = false;
                                    }
                                }
                                frame.Dispose();
                                grey.Dispose();
                            }
                            else
                            {
                                ChCount++;
                                if (ChCount >= 10) ChCount = 0;
                            }
                        }
                        catch (Exception e) { Console.WriteLine("newFrame : "+e.ToString()); }
                    }
                }
            }
        }

       /// <summary>
       /// Runs detection on a bitmap of any size and returns result in the same layout as pCheck.
       /// Returns null on any failure.
       /// </summary>
       public int[] fromfile1(Bitmap bmp)
        {
            int[] result = { 0, 0, 0, 0, 0, 0, 0 };
            int[] circles = { 0, 0, 0, 0, 0, 0, 0 };
            try
            {
                 byte[] data = BitmapToByteArray(bmp);
                 // Passes the real bitmap size, so any size works as long as BitmapToByteArray
                 // yields Width * Height bytes.
                 IntPtr found = CirIris(data, bmp.Width, bmp.Height);
                 Marshal.Copy(found, circles, 0, 7);
                 
                 int pupilX = circles[0];
                 int pupilY = circles[1];
                 int pupilRadius = circles[2];
                 int irisRadius = circles[3];
                 // The iris centre is copied from the same two slots as the pupil centre, so both
                 // circles share one centre.
                 int irisX = circles[0];
                 int irisY = circles[1];
                 int score = circles[4];
                 result[0] = pupilRadius;
                 result[1] = pupilX;
                 result[2] = pupilY;
                 result[3] = irisRadius;
                 result[4] = irisX;
                 result[5] = irisY;
                 result[6] = score;
                 return result;
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
                return null;
            }

        }

       public Bitmap fromfile2(Bitmap bmp,int px,int py,int pr,int ir)
       {
           try
           {
               // The caller supplies one centre for both circles. pr is the pupil radius and ir is
               // the iris radius.
               Bitmap k7Image = getK7Image(bmp, px, py, ir, px, py, pr);
               return k7Image;
                 
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
                return null;
            }

        }
        public Bitmap fromfile(Bitmap bmp)
        {
            int[] circles = { 0, 0, 0, 0, 0, 0, 0 };
            try
            {
                byte[] data = BitmapToByteArray(bmp);
                // The size passed to the detector is fixed at 640 x 480, so bmp must have exactly
                // those dimensions for the byte buffer to line up.
                IntPtr found = CirIris(data, 640, 480);
                Marshal.Copy(found, circles, 0, 7);

                int pupilX = circles[0];
                int pupilY = circles[1];
                int pupilRadius = circles[2];
                int irisRadius = circles[3];
                int irisX = circles[0];
                int irisY = circles[1];
                
                // Returns the K7 image only. No record is built on this path.
                Bitmap k7Image = getK7Image(bmp, irisX, irisY, irisRadius, pupilX, pupilY, pupilRadius);
                return k7Image;

            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
                return null;
            }

        }

       /// <summary>
       /// Worker loop started by StartAutoCapture. It runs until startcapture is cleared or a newer
       /// worker has been started, and captureLock keeps the newer one waiting until it has ended.
       /// Every capture event it raises runs on this thread.
       /// </summary>
       private void pCheck()
        {
            #region------check Auto Capture-------
            // A newer worker blocks here until the previous one reaches Monitor.Exit.
            Monitor.Enter(captureLock);
            try
            {
                
                // The thread check ends a replaced worker even when startcapture has been set
                // again by a newer start.
                while (startcapture && captureThread == Thread.CurrentThread)
                {
                    if (Timeout)
                    {
                        framecount = 0;
                        // StopAutoCapture clears startcapture, so the loop ends after this pass.
                        // Later steps in the same pass then reach the branch that only sets next.
                        if (stopPreviewOnCapture) StopPreview();
                        StopAutoCapture();
                        CaptureTimeout(this);

                    }
                    if (nextth)
                    {
                        // nextth is cleared here and set again at the end of the pass, so the loop
                        // checks pbmp on every pass. Work is done only when newframe has stored a
                        // frame there.
                        nextth = false;
                        if (pbmp != null)
                        {
                            Bitmap img = pbmp;
                           
                            int img_w = img.Width, img_h = img.Height;
                            // The eighth slot holds the BioQuality value for the single and
                            // multiple attempt kinds. It stays 0 for the other kinds.
                            int[] result = { 0, 0, 0, 0, 0, 0, 0 ,0};
                            int[] circles = { 0, 0, 0, 0, 0, 0, 0 };
                            if (startcapture )
                            {
                                // Counts frames examined since the last start.
                                skipframe++;
                                Bitmap grey = irisobj.Grayscale(img);
                                // One byte per pixel. The same buffer feeds both CirIris and
                                // BioQuality.
                                byte[] data = BitmapToByteArray(grey);
                                IntPtr found = CirIris(data, 640, 480);
                                // CirIris returns at least seven ints. After the reorder below,
                                // result holds [pupil r, x, y, iris r, x, y, score], with both
                                // circles sharing the one centre from indexes 0 and 1.
                                Marshal.Copy(found, circles, 0, 7);

                                int pupilX = circles[0];
                                int pupilY = circles[1];
                                int pupilRadius = circles[2];
                                int irisRadius = circles[3];
                                int irisX = circles[0];
                                int irisY = circles[1];
                                int score = circles[4];
                                // Slot 5 holds the focus value used in the acceptance test below.
                                int focus = circles[5];

                                result[0] = pupilRadius;
                                result[1] = pupilX;
                                result[2] = pupilY;
                                result[3] = irisRadius;
                                result[4] = irisX;
                                result[5] = irisY;
                                result[6] = score;

                                // The box around the iris is 0.6 r wider on each side and 0.2 r
                                // taller. For irisRadius = 100 at (320, 240) it spans x 160..480
                                // and y 120..360, which fits in 640 x 480, so kinds 3 and 7 may
                                // proceed.
                                int marginX = (int)(0.6 * irisRadius);
                                int marginY = (int)(0.2 * irisRadius);
                                int zoneLeft = pupilX - irisRadius - marginX;
                                int zoneTop = pupilY - irisRadius - marginY;
                                int zoneRight = pupilX + irisRadius + marginX;
                                int zoneBottom = pupilY + irisRadius + marginY;

                                // framecount counts frames whose score (result[6]) is above 40
                                // since the last start or capture. The acceptance test below
                                // relaxes as this count grows.
                                if (result[6] > 40) framecount++;
                                // The vertical bounds are checked against a fixed 480-row frame.
                                // TICKET and ISOTYPE also check the left and right edges against
                                // the real image width further down.
                                if (zoneBottom < 480 && zoneTop > 0)
                                {
                                    // A frame is accepted when its score is between 40 and 100 and
                                    // focus clears a bar that drops with framecount. The bar is 400
                                    // at once, 250 after 5 frames when the score is above 50, 200
                                    // after 10 frames, and 100 after 20 frames.
                                    if (result[6] > 40 && result[6] < 100 && ((focus > 400) || (result[6] > 50 && focus > 250 && framecount > 5) || (focus > 200 && framecount > 10) || (focus > 100 && framecount > 20)))
                                    {
                                        // Makes newframe drop the next nine frames while this
                                        // capture is handled.
                                        ChCount = 1;

                                        int kind = this.CapKind;
                                        // Kinds 1 and 2 deliver the whole grayscale frame at once,
                                        // with BioQuality in result[7]. They then also build and
                                        // send the K7 record for the same frame.
                                        if (CapKind == (int)Constants.ACQ_SINGLE_ATTEMPT || this.CapKind == (int)Constants.ACQ_MULTIPLE_ATTEMPT)
                                        {

                                            // Resets the relaxation counter so the next attempt
                                            // starts again at the strictest focus threshold.
                                            framecount = 0;
                                            if (stopPreviewOnCapture) StopPreview();
                                            StopAutoCapture();
                                            //Single frame capture
                                            // The argument order matches the import (x0, y0,
                                            // radius, sradius): the centre, then the iris radius,
                                            // then the pupil radius.
                                            double quality = BioQuality(data, pupilX, pupilY, irisRadius, pupilRadius);
                                            // The cast truncates toward zero. For example, 73.9 is
                                            // stored as 73.
                                            result[7] = (int)quality;
                                            pbmp = null;
                                            if (grey != null)
                                            {
                                                ChCount = 1;
                                                pbmp = null;
                                                // The image event carries grey, the grayscale copy
                                                // made on this pass, with the full result including
                                                // quality.
                                                captureCompletedImage?.Invoke(this, new IrisEventArg(result, grey, kind));
                                            }
                                            // Re-arms the handshake. No new frame arrives because
                                            // StopAutoCapture has already cleared startcapture.
                                            next = true;
                                            //iso capture
                                            Bitmap k7Image = getK7Image(img, irisX, irisY, irisRadius, pupilX, pupilY, pupilRadius);

                                            if (k7Image != null)
                                            {
                                                int[] pixels = BmpToArrayK7(k7Image);
                                                // Four bytes per packed int. For a 200 x 150 image,
                                                // that is 30000 ints and 120000 bytes of unmanaged
                                                // memory.
                                                int size = Marshal.SizeOf(pixels[0]) * pixels.Length;
                                                IntPtr pixelBuffer = Marshal.AllocHGlobal(size);
                                                byte[] j2k = null;
                                                try
                                                {
                                                    Marshal.Copy(pixels, 0, pixelBuffer, pixels.Length);
                                                }
                                                catch (Exception ep)
                                                {
                                                    Console.WriteLine(ep.ToString());
                                                }

                                                int compression = 100;
                                                // Raises the compression argument by 10 and
                                                // re-encodes until the file is at most 3510 bytes.
                                                // For example, if 100 gives 4000 bytes and 110 gives
                                                // 3400 bytes, two passes run and compression ends at
                                                // 120.
                                                do
                                                {
                                                    ImageToJ2k(pixelBuffer, "a.bmp", tempPath, Convert.ToString(compression), k7Image.Width, k7Image.Height, 24);
                                                    // The encoder output is read back from disk, so
                                                    // tempPath must be writable for the capture to
                                                    // finish.
                                                    j2k = File.ReadAllBytes(tempPath);
                                                    compression += 10;
                                                } while (j2k.Length > 3510);


                                                File.Delete(tempPath);

                                                if (j2k.Length < 5490)
                                                {
                                                    // The circle fields are all passed as zero. The
                                                    // image size, the eye side in IrisPosition and the
                                                    // fixed kind values go into the record.
                                                    byte[] isoRecord = toIIR_2011(j2k, 0, 0, 0, 0, 0, 0, k7Image.Height, k7Image.Width, 8, IrisPosition, 7);
                                                    if (isoRecord != null)
                                                    {
                                                        ChCount = 1;
                                                        pbmp = null; 
                                                        if (k7Image != null)
                                                        {
                                                            CaptureCompletedIso(this,isoRecord);
                                                        }
                                                    }
                                                }
                                                pbmp = null;
                                                data = null;
                                                img = null;
                                                j2k = null;
                                                grey = null;
                                                pixels = null;
                                                k7Image = null;
                                                // Frees the buffer allocated above. This is reached
                                                // only inside the k7Image check where it was
                                                // allocated.
                                                Marshal.FreeHGlobal(pixelBuffer);
                                            }
                                        }
                                        else if (CapKind == (int)Constants.TICKET && (zoneLeft > 0 && zoneTop > 0 && zoneRight < img_w && zoneBottom < img_h))
                                        {
                                            framecount = 0;
                                            ChCount = 1;
                                            if (stopPreviewOnCapture) StopPreview();
                                            StopAutoCapture();
                                            Bitmap k3Image = getK3Image(img, irisX, irisY, irisRadius, pupilX, pupilY, pupilRadius);	//K3
                                            pbmp = null;
                                            // This event is raised directly rather than through
                                            // ?.Invoke.
                                            if (k3Image != null )
                                                captureCompletedImage(this, new IrisEventArg(result, k3Image, kind));
                                            next = true;
                                            k3Image = null;
                                        }
                                        
                                        else if (CapKind == (int)Constants.ISOTYPE && (zoneLeft > 0 && zoneTop > 0 && zoneRight < img_w && zoneBottom < img_h))
                                        {
                                            framecount = 0;
                                            ChCount = 1;
                                            if (stopPreviewOnCapture) StopPreview();
                                            StopAutoCapture();
                                            Bitmap k7Image = getK7Image(img, irisX, irisY, irisRadius, pupilX, pupilY, pupilRadius);

                                            if (k7Image != null)
                                            {
                                                int[] pixels = BmpToArrayK7(k7Image);
                                                int size = Marshal.SizeOf(pixels[0]) * pixels.Length;
                                                IntPtr pixelBuffer = Marshal.AllocHGlobal(size);
                                                byte[] j2k = null;
                                                try
                                                {
                                                    Marshal.Copy(pixels, 0, pixelBuffer, pixels.Length);
                                                }
                                                catch (Exception ep)
                                                {
                                                    Console.WriteLine(ep.ToString());
                                                }

                                                // ISOTYPE starts at a higher compression and has a
                                                // tighter 2490-byte limit than the path above, which
                                                // starts at 100 with a 3510-byte limit.
                                                int compression = 180;
                                                do
                                                {
                                                    ImageToJ2k(pixelBuffer, "a.bmp", tempPath, Convert.ToString(compression), k7Image.Width, k7Image.Height, 24);
                                                    j2k = File.ReadAllBytes(tempPath);
                                                    compression += 10;
                                                } while (j2k.Length > 2490);


                                                File.Delete(tempPath);

                                                if (j2k.Length <= 2490)
                                                {
                                                    byte[] isoRecord = toIIR_2011(j2k, 0, 0, 0, 0, 0, 0, k7Image.Height, k7Image.Width, 8, IrisPosition, 7);
                                                    if (isoRecord != null)
                                                    {
                                                        ChCount = 1;
                                                        pbmp = null; 
                                                        if (k7Image != null)
                                                        {
                                                            // A 400 x 300 copy of the K7 image is shown, while
                                                            // the record holds the full K7 size.
                                                            Bitmap scaled = new Bitmap(k7Image, new Size(400, 300));
                                                            captureCompletedImage?.Invoke(this, new IrisEventArg(result, scaled, kind));
                                                            CaptureCompletedIso(this, isoRecord);
                                                        }
                                                    }
                                                }
                                                pbmp = null;
                                                img = null;
                                                next = true;
                                                Marshal.FreeHGlobal(pixelBuffer);
                                            }

                                        }

                                        // Shared cleanup for every accepted frame, including
                                        // TICKET and ISOTYPE frames that failed the edge test. It
                                        // drops the handed frame and lets newframe offer the next
                                        // one.
                                        pbmp = null;
                                        next = true;
                                        pbmp = null;
                                        data = null;
                                        img = null;
                                    }
                                    else
                                    {
                                        // The frame was rejected by score or focus, so it is
                                        // released and the next one is requested.
                                        pbmp = null;
                                        next = true;
                                        data = null;
                                        img = null;
                                    }
                                }
                            }
                            else
                            {
                                next = true;
                            }

                        }
                        next = true;
                        nextth = true;
                    }
                }
                // Runs once the loop has ended, to release the bitmaps held across many frames.
                GC.Collect();
                GC.WaitForFullGCComplete();
            }
            catch (PelderioException eo) { throw eo; }
            catch (Exception e)
            {
                next = true;
                // A worker that fails frees the guard, so the next start spawns a new one.
                if (captureThread == Thread.CurrentThread)
                    isAutocaptureStart = false;
            }
                next = true;
            // Lets a worker waiting on captureLock begin its loop.
            Monitor.Exit(captureLock);
                #endregion
        }

        private bool checkAutoCapture(Bitmap bmp)
        {
            #region------check Auto Capture-------
            try
            {
               // grayscale redraws the bitmap onto itself, so bmp is changed in place and kbitmap
               // refers to the same object.
               kbitmap = grayscale(ref bmp);
              if (kbitmap != null)
                {
                    // Shrinks the frame by fact before scoring and searching. For example, 640 x
                    // 480 becomes 160 x 120.
                    Bitmap scaled = ResizeBitmap(ref kbitmap, kbitmap.Width / fact, kbitmap.Height / fact);

                    int score = irisobj.getScore(ref scaled);




                    int img_w = kbitmap.Width, img_h = kbitmap.Height;
                    int[] result = { 0, 0, 0, 0, 0, 0, 0 };
                    if (startcapture)
                    {
                        result = irisobj.findIris(ref scaled, score);
                        Console.WriteLine("lr"+result[3]);

                        // The same zone as in pCheck, but built from the limbus radius and centre
                        // in result slots 3 to 5.
                        int marginX = (int)(0.6 * result[3]);
                        int marginY = (int)(0.2 * result[3]);
                        int zoneLeft = result[4] - result[3] - marginX;
                        int zoneTop = result[5] - result[3] - marginY;
                        int zoneRight = result[4] + result[3] + marginX;
                        int zoneBottom = result[5] + result[3] + marginY;

                        // The pupil radius in result[0] and the limbus radius in result[3] are
                        // checked against the full-resolution bounds set in the constructor.
                        if (result[0] >= pupilRadiusMin && result[0] <= pupilRadiusMax && result[3] >= limbusRadiusMin && result[3] <= limbusRadiusMax)
                        {
                            if (CapKind == (int)Constants.ACQ_SINGLE_ATTEMPT || CapKind == (int)Constants.ACQ_MULTIPLE_ATTEMPT)
                            {

                                ChCount = 1;
                                if (stopPreviewOnCapture) StopPreview();
                                StopAutoCapture();
                                //Single frame capture
                                next = true;
                                // The event carries the grayscale bitmap kbitmap, which is the
                                // caller's bmp after it has been changed in place.
                                captureCompletedImage(this, new IrisEventArg(result, kbitmap, CapKind));
                                //iso capture
                                next = true;
                            }
                            else if (CapKind == (int)Constants.TICKET && (zoneLeft > 0 && zoneTop > 0 && zoneRight < img_w && zoneBottom < img_h))
                            {
                                ChCount = 1;
                                if (stopPreviewOnCapture) StopPreview();
                                StopAutoCapture();
                                Bitmap k3Image = getK3Image(kbitmap, result[4], result[5], result[3], result[1], result[2], result[0]);    //K3
                                next = true;
                                captureCompletedImage(this, new IrisEventArg(result, k3Image, CapKind));
                            }
                            else if (CapKind == (int)Constants.ISOTYPE && (zoneLeft > 0 && zoneTop > 0 && zoneRight < img_w && zoneBottom < img_h))
                            {
                                ChCount = 1;
                                Bitmap k7Image = getK7Image(kbitmap, result[0], result[1], result[3], result[0], result[1], result[2]);

                                if (k7Image != null)
                                {
                                    int[] pixels = BmpToArrayK7(k7Image);

                                    int size = Marshal.SizeOf(pixels[0]) * pixels.Length;
                                    IntPtr pixelBuffer = Marshal.AllocHGlobal(size);
                                    byte[] j2k = null;
                                    try
                                    {
                                        Marshal.Copy(pixels, 0, pixelBuffer, pixels.Length);
                                    }
                                    catch (Exception ep)
                                    {
                                        Console.WriteLine(ep.ToString());
                                    }

                                    // Same size-driven loop as the ISOTYPE branch in pCheck. Here
                                    // it writes "ccc.jp2" relative to the current working
                                    // directory instead of tempPath.
                                    int compression = 180;
                                    do
                                    {
                                        ImageToJ2k(pixelBuffer, "a.bmp", "ccc.jp2", Convert.ToString(compression), k7Image.Width, k7Image.Height, 24);
                                        j2k = File.ReadAllBytes("ccc.jp2");
                                        compression += 10;
                                    } while (j2k.Length > 2490);


                                    File.Delete("ccc.j2k");

                                    // The record is built only when the file ends strictly below
                                    // 2490 bytes. A file of exactly 2490 bytes ends the loop but
                                    // raises no event.
                                    if (j2k.Length < 2490)
                                    {
                                        byte[] isoRecord = toIIR_2011(j2k, 0, 0, 0, 0, 0, 0, k7Image.Height, k7Image.Width, 8, IrisPosition, 7);
                                        if (isoRecord != null)
                                        {
                                            if (stopPreviewOnCapture) StopPreview();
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
                            // A frame outside the radius bounds goes to the preview event with its
                            // score and result instead.
                            FrameRecieve(this, new NewFrameEventArgs(kbitmap, score, result));
                        }

                    }
                    else
                    {
                        next = true;
                        FrameRecieve(this, new NewFrameEventArgs(kbitmap, score, result));
                    }
                }
            }
            catch (Exception e)
            {
                next = true;
            }
            next = true;
            return true;
            #endregion
        }
        #endregion
        
        #region------preview-----
        public bool StartPreview()
        {
            bool r = false;
            try
            {
                // Returns false if the device is not initialized or preview is already on. A
                // second call therefore does not restart the timeout window.
                if (init && (!preview))
                {
                    if (!previewStarted)
                    {
                        preview = true;
                        r = true;
                        previewStarted = true;
                    }
                    else
                    {
                        preview = true;
                        r = true;
                    }
                    // Starts the capture window when preview begins. Any timeout of zero or less
                    // is stored as -1, which disables the check in newframe.
                    if (captureTimeOut > 0)
                    {
                        captureStart = System.DateTime.Now;
                        stop = captureStart.AddMilliseconds(captureTimeOut);
                    }
                    else
                    {
                        captureTimeOut = -1;
                    }
                }

                else
                {
                }
            }
            catch (Exception e) { }
            return r;
        }

         /// <summary>
         /// The result uses the default 32-bit ARGB format whatever the source format is. The
         /// caller owns and disposes it.
         /// </summary>
         private Bitmap ResizeBitmap(ref Bitmap sourceBMP, int width, int height)
        {
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
                g.DrawImage(sourceBMP, 0, 0, width, height);
            return result;
        }

        /// <summary>
        /// Always returns true. It also clears startcapture, which ends a running pCheck loop, so
        /// the next StartAutoCapture spawns a new one.
        /// </summary>
        public bool StopPreview()
        {
            bool r = false;
            try
            {
                // Both branches leave the same state. Preview is off, capture is disarmed, and
                // previewStarted stays true.
                if (isStartPreview())
                {
                    preview = false;
                    r = true;
                    previewStarted = true;
                    startcapture = false;
                }
                else
                {
                    r = true;
                    preview = false;
                    r = true;
                    previewStarted = true;
                    startcapture = false;
                }
                // Clearing the guard lets the next StartAutoCapture start a new worker.
                isAutocaptureStart = false;
            }
            catch (Exception e) { }
            return r;
        }

        #endregion

        #region------release memory-----
        
        public bool finalizeDevice()
        {
            bool result = false;

            // Returns true at once when the device was never initialized.
            if (isInitialize())
            {
                try
                {
                    if (previewStarted)
                    {
                        // Stops capture first so newframe and pCheck go idle before the source
                        // shuts down.
                        StopPreview();
                        StopAutoCapture();
                        if (moniker != null)
                        {
                            if (VideoSourcePlayer1.VideoSource != null)
                            {
                                // Asks the player to stop, then polls IsRunning up to 30 times at
                                // 100 ms, about three seconds, before forcing Stop.
                                VideoSourcePlayer1.SignalToStop();

                                for (int i = 0; i < 30; ++i)
                                {
                                    if (VideoSourcePlayer1.IsRunning == false)
                                        break;

                                    System.Threading.Thread.Sleep(100);
                                }
                                if (VideoSourcePlayer1.IsRunning == true)
                                {
                                    VideoSourcePlayer1.Stop();
                                }

                                // Detaching the source lets the player stop without touching the
                                // device again.
                                VideoSourcePlayer1.VideoSource = null;
                            }
                            VideoSourcePlayer1.Stop();
                            VideoCaptureSource.Stop();
                            init = false;
                            result = true;
                            isAutocaptureStart = false;
                        }
                        else
                        {
                            result = true;
                        }
                        // Clearing init lets a later InitializeDevice open the device again.
                        init = false;
                        preview = false;
                        previewStarted = false;
                    }
                    else
                    {
                        // This branch is for a device that was opened but never previewed. Its
                        // teardown matches the branch above.
                        StopPreview();
                        StopAutoCapture();
                        init = false;
                        preview = false;
                        previewStarted = false;
                        if (moniker != null)
                        {

                            if (VideoSourcePlayer1.VideoSource != null)
                            {
                                VideoSourcePlayer1.SignalToStop();

                                for (int i = 0; i < 30; ++i)
                                {
                                    if (VideoSourcePlayer1.IsRunning == false)
                                        break;

                                    System.Threading.Thread.Sleep(100);
                                }
                                if (VideoSourcePlayer1.IsRunning == true)
                                {
                                    VideoSourcePlayer1.Stop();
                                }

                                VideoSourcePlayer1.VideoSource = null;
                            }
                            VideoSourcePlayer1.Stop();
                            VideoCaptureSource.Stop();
                            init = false;
                            result = true;
                            isAutocaptureStart = false;
                        }
                        else
                        {
                            startcapture = false;
                            init = false;
                            result = true;
                            isAutocaptureStart = false;
                        }

                    }
                }
                catch (Exception e) { }
            }
            else result = true;
            return result;
        }

        #endregion

        /// <summary>
        /// Wraps the two circles given by the caller and passes them to irisobj. The mask list
        /// comes from there.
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
        #endregion

        #region------Private FUNCtion-----
        //return init
        private bool isInitialize()
        {
            return init;
        }
        //return preview mode
        private bool isStartPreview()
        {
            return preview;
        }
        //return isStartAutoCapture mode
        private bool isStartAutoCapture()
        {
            return startcapture;
        }
        #region-----do nothing------
        private bool setCapture()
        {
            StopAutoCapture();
            fact = 4;
            irisobj.fact = 4;
            irisobj.cap = true;
            cap = true;
            return true;
        }

        private Bitmap grayscale(ref Bitmap img)
        {
            try
            {
                // Draws the bitmap onto itself through a color matrix, so the input is converted
                // in place and returned.
                Graphics g = Graphics.FromImage(img);


                // Each output channel is 0.3 R + 0.59 G + 0.11 B. For example, (100, 200, 50)
                // gives 30 + 118 + 5.5 = 153.5, stored as 153.
                ColorMatrix colorMatrix = new ColorMatrix(
                   new float[][]
                      {
                         new float[] {0.3f, 0.3f, 0.3f, 0, 0},
                         new float[] {0.59f, 0.59f, 0.59f, 0, 0},
                         new float[] {0.11f, 0.11f, 0.11f, 0, 0},
                         new float[] {0, 0, 0, 1, 0},
                         new float[] {0, 0, 0, 0, 1}
                      });
                ImageAttributes imgAttr = new ImageAttributes();
                imgAttr.SetColorMatrix(colorMatrix);
                g.DrawImage(img,
                   new System.Drawing.Rectangle(0, 0, img.Width, img.Height),
                   0, 0, img.Width, img.Height,
                   GraphicsUnit.Pixel, imgAttr);
                return img;
            }
            catch (Exception e) { Console.WriteLine("Gray scale " + e.ToString()); }
            // Returns null if drawing fails, and the error is written to the console.
            return null;
        }
        public unsafe Bitmap processImage(Bitmap image)
        {

            // Writes into a new bitmap and leaves the input unchanged.
            Bitmap s = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            BitmapData BD1 = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData BD2 = s.LockBits(new Rectangle(0, 0, s.Width, s.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);


            int avg = 0;
            byte* p1 = (byte*)BD1.Scan0;
            byte* p2 = (byte*)BD2.Scan0;
            for (int y = 0; y < BD1.Height; y++)

            {
                for (int x = 0; x < BD1.Width; x++)
                {
                    // A plain mean of the three color bytes, so (100, 200, 50) gives 350 / 3 =
                    // 116. Alpha is copied as it is.
                    avg = (p1[0] + p1[1] + p1[2])/3;
                    p2[0] = (byte)avg;
                    p2[1] = (byte)avg;
                    p2[2] = (byte)avg;
                    p2[3] = p1[3];
                    p1 += 4;
                    p2 += 4;
                }
                // Skips the row padding. Both bitmaps have the same size and format, so the source
                // stride also fits the destination.
                p1 += BD1.Stride - BD1.Width * 4;
                p2 += BD1.Stride - BD1.Width * 4;
            }
            s.UnlockBits(BD2);
            image.UnlockBits(BD1);
            return s;
        }
        private Bitmap getK7Image(Bitmap bmp, int ix, int iy, int ir, int px, int py, int pr)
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
                // Raises the contrast, finds the eyelids, then masks the image using the pupil and
                // iris circles. Any exception gives null.
                Bitmap contrasted = ExtBitmap.Contrast(bmp, 15);

                Bitmap eyelids = ExtBitmap.Eyelids(contrasted);
                Bitmap masked = ExtBitmap.getEyelids(eyelids, pupil, iris, contrasted);
                return masked;
            }
            catch (Exception e) { }
            return null;
        }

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
                // The crop comes from ExtBitmap.getK3 using both circles. null from there, or any
                // exception, gives null.
                Bitmap bitmap = ExtBitmap.getK3(pupil, iris, bmp);
                if (bitmap != null)
                {
                    return bitmap;
                }
            }
            catch (Exception e) { }
            return null;
        }
       private static unsafe int[] BmpToArrayK7(Bitmap image)
        {
            int Height = image.Height;
            int Width = image.Width;
            int cnt = 0;
            int[] pixels = new int[image.Width * image.Height];
            // Locks the image as 24-bit RGB, 3 bytes per pixel, converting if its format differs.
            BitmapData BD1 = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* p = (byte*)BD1.Scan0;

            // Padding at the end of each row. For a width of 641, the stride is 1924 and the row
            // holds 1923 bytes, so 1 byte is skipped.
            int nOffset = BD1.Stride - Width * 3;

            byte grey;
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    // Reads the first byte of each pixel, which is blue in GDI+ byte order. The
                    // result is grey only if the image is already grayscale.
                    grey = p[0];
                    pixels[cnt] = RGB2Color(grey, grey, grey);

                    cnt++;

                    p += 3;
                }
                p += nOffset;
            }

            image.UnlockBits(BD1);

            
            return pixels;
        }
        private static int RGB2Color(int r, int g, int b)
        {
            // Packs opaque ARGB. Grey 0x80 gives 0xFF808080, which is negative as an int because
            // of the alpha bit.
            return unchecked((int)0xff000000 | (r << 16) | (g << 8) | b);
        }
        private static byte[] toIIR_2011(byte[] data, int largecenx, int largecety, int largeradius, int smallcenx, int smallcety, int smallradius, int height, int width, int kind, int subtype,int kindi)
        {
            DateTime now = System.DateTime.Now;
           // Each date part goes through a formatted string and back to an int.
           int year= Convert.ToInt32(now.ToString("yyyy"));
            int month = Convert.ToInt32(now.ToString("MM"));
            int day = Convert.ToInt32(now.ToString("dd"));
            int hour = Convert.ToInt32(now.ToString("HH"));
            int minute = Convert.ToInt32(now.ToString("mm"));
            int second = Convert.ToInt32(now.ToString("ss"));
            
            // The leading "0" pads the year to four hex digits when it has three, and every
            // one-digit month to two. Day, hour, minute and second are padded only when needed, so
            // the time string is 18 hex characters, or 9 bytes.
            string hexYear = "0"+year.ToString("X");
            string hexMonth = "0" + month.ToString("X");
            string hexDay = day.ToString("X");
            string hexHour = hour.ToString("X");
            string hexMinute = minute.ToString("X");
            string hexSecond = second.ToString("X");
            if (hexHour.Length == 1)
            {
                hexHour = "0" + hexHour;
            }
            if (hexDay.Length == 1)
            {
                hexDay = "0" + hexDay;
            }
            if (hexMinute.Length == 1)
            {
                hexMinute = "0" + hexMinute;
            }
            if (hexSecond.Length == 1)
            {
                hexSecond = "0" + hexSecond;
            }
            // "ffff" fills the last two bytes of the time field.
            string hexTime = hexYear+hexMonth+hexDay+hexHour+hexMinute+hexSecond+"ffff";
            byte[] IIR_TIME = Pelderio.StringToByteArray(hexTime);
            int data_length = data.Length;
            // The fixed fields written below add up to 68 bytes when ints take four bytes and
            // shorts two. For a 2400-byte image, total_size is 2468.
            int total_size = data_length + 17 + 51;
            MemoryStream buffer = new MemoryStream();
            DataOutputStream stream = new DataOutputStream(new BinaryWriter(buffer));
            stream.WriteBytes("IIR\0");
            stream.WriteBytes("020\0");
            stream.WriteInt(total_size);
            stream.WriteShort(1);
            stream.WriteBytes((byte)0);
            stream.WriteBytes((byte)1);
            
            // The length covers everything after the first 16 header bytes. For the 2400-byte
            // example, it is 2452.
            int length = total_size - 16;
            stream.WriteInt(length);
            stream.Write(IIR_TIME, 0, IIR_TIME.Length);

            stream.WriteBytes((byte)1);
            byte[] EYE_COLOR = Pelderio.StringToByteArray("2863");
            stream.Write(EYE_COLOR, 0, EYE_COLOR.Length);
            byte[] RESERVED_BYTES = Pelderio.StringToByteArray("0000");
            stream.Write(RESERVED_BYTES, 0, RESERVED_BYTES.Length);
            stream.WriteBytes((byte)0);
            stream.WriteBytes((byte)0);
            
            
            stream.WriteBytes((byte)1);
            // The eye side from StartAutoCapture goes here, and kindi follows it.
            stream.WriteBytes((byte)subtype);

            stream.WriteBytes((byte)kindi);
            stream.WriteBytes((byte)10);
            stream.WriteBytes((byte)0);

            // Width and height are cast to 16 bits, so values above 32767 would not fit.
            stream.WriteShort((Int16)width);
            //Write Height
            stream.WriteShort((Int16)height);

            //IRIS_PROPERTIES_1
            stream.WriteBytes((byte)8);
            //IRIS_PROPERTIES_2
            stream.WriteShort((Int16)205);
            //IRIS_PROPERTIES_3
            stream.WriteShort((Int16)(-1));
            //IRIS_PROPERTIES_4
            stream.WriteShort((Int16)(-1));
            //IRIS_CENTER_SMALL_X
            stream.WriteShort((Int16)smallcenx);
            //IRIS_CENTER_LARGE_X
            stream.WriteShort((Int16)largecenx);
            //IRIS_CENTER_SMALL_Y
            stream.WriteShort((Int16)smallcety);
            //IRIS_CENTER_LARGE_Y
            stream.WriteShort((Int16)largecety);
            //IRIS_DIAMETER_SM_X
            stream.WriteShort((Int16)smallradius );
            //IRIS_DIAMETER_LG_X
            stream.WriteShort((Int16)largeradius );
            // The image length comes right before the image bytes, which close the record.
            stream.WriteInt(data_length);
            stream.Write(data, 0, data.Length);
            
            
            stream.Flush();
            // The record is the whole stream, with header and image data in the order written.
            byte[] record = buffer.ToArray();
            return record;
        }

        private static byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            // Each pair of hex digits becomes one byte, so "0C" gives 12. The input needs an even
            // length, because an odd one makes the last Substring throw.
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
        #endregion
        #endregion
        public string getSDKVersion()
            {
                return "3.0";
            }


        public string getVid()
        {
            // Vendor id from the last matching isDeviceConnected. It is null before a match.
            return vendorId;
        }

        private unsafe byte[] BitmapToByteArray(Bitmap image)
        {
            int Height = image.Height;
            int Width = image.Width;
            // One byte per pixel, laid out row by row, as CirIris and BioQuality take it.
            byte[] pixels = new byte[ Width * Height];
            BitmapData BD1 = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int count = 0;
            byte* p = (byte*)BD1.Scan0;

            // Skips the stride padding. For a width of 640, the offset is 0 because 1920 is
            // already a multiple of 4.
            int nOffset = BD1.Stride - Width * 3;

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    
                    // Keeps only the first byte of each pixel, which is blue in GDI+ order. This
                    // is enough for the grayscale frames passed in.
                    pixels[count]= p[0];
                    count++;
                    p += 3;
                }
                p += nOffset;
            }
            image.UnlockBits(BD1); 
            return pixels;
        }


        #region------Dispose------
        public void Dispose()
        {
            // Disposes managed parts and then suppresses finalization. No finalizer is declared
            // here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {

                    // Releases the player and drops the references to the source and the handed
                    // frame. Repeat calls do nothing because of the disposed flag.
                    VideoSourcePlayer1.Dispose();
                    VideoCaptureSource = null;
                    next = true;
                    pbmp = null;
                }

                disposed = true;
            }
        }
        #endregion

    }
}
