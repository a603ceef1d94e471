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
    public class Pelderio :IDisposable
    {
        #region ---Libary DLLs----
        
        [DllImport("libPelderioApiDll.dll", EntryPoint = "ImageToJ2k")]
        private static extern int ImageToJ2k(IntPtr c, string str, string str1, string cmp, int width, int height, int depth);

        [DllImport("libPelderioApiDll.dll", EntryPoint = "CirIris")]
        private static extern IntPtr CirIris(byte[] sendtoC, int width, int height);

        [DllImport("libPelderioApiDll.dll", EntryPoint = "BioQuality")]
        private static extern double BioQuality(byte[] sendtoC, int x0, int y0, int radius, int sradius);

        [DllImport("libPelderioApiDll.dll", EntryPoint = "internalEncodeImageToJ2K")]
        private static extern byte[] internalEncodeImageToJ2K(IntPtr pixel, int width, int height, string compression, ref int length);

        #endregion

        public event OnFrameRecieve FrameRecieve;
        public event OnCaptureCompletedImage captureCompletedImage;
        public event OnCaptureCompletedISO CaptureCompletedIso;
        public event OnCaptureTimeout CaptureTimeout;

        #region----static function------
        public static void AddEnvironmentPaths()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", path);
        }
        #endregion

        #region ---inner variable----
        VideoCaptureDevice VideoCaptureSource;
        VideoSourcePlayer VideoSourcePlayer1 = new VideoSourcePlayer();
        private string moniker;
        private string vendorId;
        private string str;
        private int fact = 4;
        private int index = -1;
        double sharpness;
        private bool init = false;
        private bool preview = false;
        private static int captureTimeOut = -1;
        private int pupilRadiusMin = 0;
        private int pupilRadiusMax = 0;
        private int limbusRadiusMin = 0;
        private int limbusRadiusMax = 0;
        private bool startcapture = false;
        private bool previewStarted = false;
        private bool Timeout = false;
        private bool cap = false;
        private Iriss irisobj = new Iriss();

        private Bitmap kbitmap;

        private int IrisPosition = -1;
        private int CapKind = -1;
        private bool stopPreviewOnCapture = false;
        private static int ChCount = 0;
        private int minQuality = 0;
        private int maxQuality = 0;

        private bool next = true;
        private bool nextth = false;
        DateTime stop;
        DateTime captureStart;
        private bool isAutocaptureStart = false;
        private Thread captureThread;
        private readonly object captureLock = new object();
        Bitmap pbmp = null;
        int framecount=0;
        int skipframe=0;
        int count = 0;
        int contron = 0;
        bool disposed = false;
        private string tempPath;
        #endregion
       

        #region----public function-------

        #region------Program Control----------
        
        /// <summary>
        /// Radii are in full-resolution pixels. irisobj gets them divided by fact, so 20/50 become
        /// 5/12 and 110/200 become 27/50 through integer division.
        /// </summary>
        public Pelderio()
        {
            tempPath = System.IO.Path.GetTempPath();
            tempPath += "\\ccc.jp2";
            setInnerRadius(20, 50);
            setOuterRadius(110, 200);
            setQualityScore(180, 6000);
            irisobj.fact = fact;
            // Disables the Windows Forms cross-thread check for the whole process. Events are
            // raised from the camera thread and the pCheck thread.
            Control.CheckForIllegalCrossThreadCalls = false;
        }
        /// <summary>
        /// fact must be non-zero and already set, because the scaled copy is computed once here.
        /// </summary>
        private void setInnerRadius(int min, int max)
        {
            pupilRadiusMin = min;
            pupilRadiusMax = max;

            irisobj.PupilMinR = min/fact;
            irisobj.PupilMaxR = max/fact;
        }

        private void setOuterRadius(int min,int max)
        {
            limbusRadiusMax = max;
            limbusRadiusMin = min;
            irisobj.LimbusMaxR = max/fact;
            irisobj.LimbusMinR = min/fact;
        }

        private void setQualityScore(int min, int max)
        {
            minQuality = min;
            maxQuality = max;

            irisobj.minQuality = min;
            irisobj.maxQuality = max;
        }
        private double getQualityScore()
        {
            return sharpness;
        }

        private int[] getInnerRadius()
        {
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
        /// <summary>
        /// Starts detection on preview frames. Position must be 0, 1 or 2, and kind must be 1, 2, 3
        /// or 7. Preview must already be running. Otherwise it returns false and only the counters
        /// and Timeout are reset.
        /// </summary>
        public bool StartAutoCapture(int kind,int position,bool StopPreview)
        {
            framecount = 0;
            skipframe = 0;
            Timeout = false;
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
                        // The timeout window starts again with the capture.
                        if (captureTimeOut > 0)
                        {
                            captureStart = System.DateTime.Now;
                            stop = captureStart.AddMilliseconds((double)captureTimeOut);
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
                        captureTimeOut = CaptureTime;
                        if (captureTimeOut > 0)
                        {
                            captureStart = System.DateTime.Now;
                            stop = captureStart.AddMilliseconds((double)captureTimeOut);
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

        /// <summary>
        /// The device is enumerated again on every call. It returns false when no supported camera
        /// is found, and the timeout is not stored then. A value of zero or less turns the timeout
        /// off.
        /// </summary>
        public bool SetCaptureTimeOut(int timeout)
        {
            Timeout = false;
            if (isDeviceConnected())
            {
                captureTimeOut = timeout;
                if (preview)
                {
                    if (captureTimeOut > 0)
                    {
                        captureStart = System.DateTime.Now;
                        stop = captureStart.AddMilliseconds((double)captureTimeOut);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clearing startcapture ends the pCheck loop. Resetting isAutocaptureStart lets the next
        /// start spawn a new worker. It always returns true.
        /// </summary>
        public bool StopAutoCapture()
        {
            bool result = false;
                startcapture = false;
                
                CapKind = -1;
                result = true;
            isAutocaptureStart = false;
            return result;
        }

        #endregion



        #region-----deviceManagement------
        
        /// <summary>
        /// Enumerates DirectShow video inputs. It stops at the first device whose vid and pid match
        /// the lists below and stores its moniker for InitializeDevice.
        /// </summary>
        public bool isDeviceConnected()
        {

            try
            {
                FilterInfoCollection videodevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                FilterInfo device = null;
                if (videodevices.Count == 0)
                    return false;

                int count = 0;
                for (int i = 0; i < videodevices.Count; i++)
                {
                    device = videodevices[i];
                    try
                    {
                        string str = device.MonikerString;
                        // Reads the field between "vid_" and the next "&", then the field after
                        // "pid_" up to the following "&". For "...vid_abcd&pid_1234&..." this
                        // gives "abcd" and "1234".
                        int num3 = str.IndexOf("vid_");
                        int index = str.IndexOf("&");
                        string strrr = str.Substring(num3 + 4, (index - num3) - 4);
                        str = str.Substring(index + 1);
                        num3 = str.IndexOf("pid_");
                        index = str.IndexOf("&");
                        string str2 = str.Substring(num3 + 4, (index - num3) - 4);
                        // Comparisons are case sensitive. A moniker without these markers throws
                        // inside the try, and that device is skipped.
                        if ((strrr == "1871" | strrr == "18ec" | strrr == "2863"))
                        {
                            if ((str2 == "3399") | (str2 == "3366") | (str2 == "3266") | (str2 == "3299") | (str2 == "0d01"))
                            {
                                moniker = device.MonikerString;
                                vendorId = strrr;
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

        /// <summary>
        /// Opens the camera found by isDeviceConnected and starts streaming. Repeated calls only
        /// reset the counters. Setting ChCount to 1 drops the first nine frames.
        /// </summary>
        public bool InitializeDevice()
        {
            bool result = false;
            try
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                if (!init)
                {
                    if (isDeviceConnected())
                    {
                        VideoCaptureSource = new VideoCaptureDevice(moniker);
                        VideoSourcePlayer1.VideoSource = VideoCaptureSource;
                        VideoSourcePlayer1.Start();
                        VideoCaptureSource.NewFrame += new NewFrameEventHandler(newframe);
                        init = true;
                        result = true;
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
                throw e1;
            }
           return result;

        }

        #endregion

        #region----datamanagement----------
        /// <summary>
        /// Runs on the camera's frame thread. Once a timeout has passed, frames are dropped without
        /// any preview until Timeout is cleared by StartAutoCapture or SetCaptureTimeOut.
        /// </summary>
        private void newframe(Object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            if (preview)
            {
                DateTime curD = System.DateTime.Now;
                if ((curD - captureStart).TotalMilliseconds > captureTimeOut && captureTimeOut > 0)
                {
                    Timeout = true;
                }
                else
                {
                    if (preview)
                    {
                        try
                        {
                            // ChCount throttles the work. Only frames that arrive while it is 0
                            // are shown or handed to pCheck. Setting it to 1 skips the next nine
                            // frames, because it counts 2..10 and then wraps to 0.
                            if (ChCount == 0)
                            {
                                Bitmap img = (Bitmap)eventArgs.Frame.Clone();
                                Bitmap img1 = irisobj.Grayscale(img);
                                if (ChCount == 0)
                                {
                                    if (img != null)
                                        if (img1 != null)
                                        {
                                            int[] qq = { 0, 0, 0, 0, 0, 0, 0 };
                                            // Preview frames carry an all-zero result array
                                            // because no detection has run on them. This handler
                                            // runs on the camera thread, not the UI thread.
                                            FrameRecieve?.Invoke(this, new NewFrameEventArgs(img1, 0, qq));
                                        }
                                }
                               
                                // Hands a grayscale copy to the pCheck thread through pbmp. While
                                // next is false, pCheck still owns the previous copy, so new
                                // frames only go to the preview.
                                if (startcapture && next)
                                {
                                    if (img != null)
                                       {
                                       pbmp = (Bitmap)img1.Clone();
                                       if (pbmp != null)
                                           {
                                            next = false;
                                            nextth = true;
                                            }
                                        next = false;
                                    }
                                }
                                img.Dispose();
                                img1.Dispose();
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
       /// Runs detection on a bitmap of any size and returns bb in the same layout as pCheck.
       /// Returns null on any failure.
       /// </summary>
       public int[] fromfile1(Bitmap bmp)
        {
            int[] qq = { 0, 0, 0, 0, 0, 0, 0 };
            int[] qq1 = { 0, 0, 0, 0, 0, 0, 0 };
            try
            {
                 byte[] data = BitmapToByteArray(bmp);
                 IntPtr xq = CirIris(data, bmp.Width, bmp.Height);
                 Marshal.Copy(xq, qq1, 0, 7);
                 
                 int r1 = qq1[0];
                 int r2 = qq1[1];
                 int r3 = qq1[2];
                 int r4 = qq1[3];
                 int r5 = qq1[0];
                 int r6 = qq1[1];
                 int r7 = qq1[4];
                 qq[0] = r3;
                 qq[1] = r1;
                 qq[2] = r2;
                 qq[3] = r4;
                 qq[4] = r5;
                 qq[5] = r6;
                 qq[6] = r7;
                 return qq;
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
                return null;
            }

        }

       /// <summary>
       /// px and py are used as the centre of both circles, pr as the pupil radius and ir as the
       /// iris radius. Returns null on failure.
       /// </summary>
       public Bitmap fromfile2(Bitmap bmp,int px,int py,int pr,int ir)
       {
           try
           {
               int radius = pr;
               int x0 = px;
               int y0 = py;
               int sradius = ir;

               int opx = px;
               int opy = py;
               Bitmap xq = getK7Image(bmp, opx, opy, sradius, x0, y0, radius);
                 
                 return xq;
                 
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
                return null;
            }

        }
        /// <summary>
        /// Passes a fixed 640 x 480 size to CirIris, so the bitmap must be that size.
        /// </summary>
        public Bitmap fromfile(Bitmap bmp)
        {
            int[] qq = { 0, 0, 0, 0, 0, 0, 0 };
            int[] qq1 = { 0, 0, 0, 0, 0, 0, 0 };
            try
            {
                byte[] data = BitmapToByteArray(bmp);
                IntPtr xq = CirIris(data, 640, 480);
                Marshal.Copy(xq, qq1, 0, 7);

                int r1 = qq1[0];
                int r2 = qq1[1];
                int r3 = qq1[2];
                int r4 = qq1[3];
                int r5 = qq1[0];
                int r6 = qq1[1];
                int r7 = qq1[4];
                qq[0] = r3;
                qq[1] = r1;
                qq[2] = r2;
                qq[3] = r4;
                qq[4] = r5;
                qq[5] = r6;
                qq[6] = r7;
                
                Bitmap xq1 = getK7Image(bmp, r5, r6, r4, r1, r2, r3);
                return xq1;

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
            Monitor.Enter(captureLock);
            try
            {
                
                while (startcapture && captureThread == Thread.CurrentThread)
                {
                    // The CaptureTimeout handler runs here. StopAutoCapture clears startcapture,
                    // so the loop ends after this pass.
                    if (Timeout)
                    {
                        framecount = 0;
                        if (stopPreviewOnCapture) StopPreview();
                        StopAutoCapture();
                        CaptureTimeout(this);

                    }
                    if (nextth)
                    {
                        nextth = false;
                        if (pbmp != null)
                        {
                            Bitmap img = pbmp;
                           
                            int img_w = img.Width, img_h = img.Height;
                            int[] bb = { 0, 0, 0, 0, 0, 0, 0 ,0};
                            int[] qq1 = { 0, 0, 0, 0, 0, 0, 0 };
                            if (startcapture )
                            {
                                skipframe++;
                                DateTime curD = System.DateTime.Now;
                                Bitmap img1 = irisobj.Grayscale(img);
                                byte[] data = BitmapToByteArray(img1);
                                // The 640 x 480 size is fixed, so the frame must be exactly that
                                // size. BitmapToByteArray yields Width*Height bytes and this
                                // buffer must match it.
                                IntPtr xq = CirIris(data, 640, 480);
                                // CirIris returns at least seven ints. After the reorder below, bb
                                // holds [pupil r, x, y, iris r, x, y, score], with both circles
                                // sharing the one centre from indexes 0 and 1.
                                Marshal.Copy(xq, qq1, 0, 7);

                                int r1 = qq1[0];
                                int r2 = qq1[1];
                                int r3 = qq1[2];
                                int r4 = qq1[3];
                                int r5 = qq1[0];
                                int r6 = qq1[1];
                                int r7 = qq1[4];
                                int r8 = qq1[5];

                                bb[0] = r3;
                                bb[1] = r1;
                                bb[2] = r2;
                                bb[3] = r4;
                                bb[4] = r5;
                                bb[5] = r6;
                                bb[6] = r7;

                                // The box around the iris is 0.6 r wider on each side and 0.2 r
                                // taller. For r4 = 100 at (320, 240) it spans x 160..480 and y
                                // 120..360, which fits in 640 x 480, so kinds 3 and 7 may proceed.
                                int l_hotzonew1 = (int)(0.6 * r4);
                                int l_hotzoneh1 = (int)(0.2 * r4);
                                int l_hotzonew2 = r4 + r4 + l_hotzonew1 * 2;
                                int l_hotzoneh2 = r4 + r4 + l_hotzoneh1 * 2;
                                int bb2 = r1 - r4 - l_hotzonew1;
                                int cc2 = r2 - r4 - l_hotzoneh1;
                                int cc3 = r1 + r4 + l_hotzonew1;
                                int cc4 = r2 + r4 + l_hotzoneh1;
                                int over_bound = 480 - cc2;

                                // framecount counts frames whose score (bb[6]) is above 40 since
                                // the last start or capture. The acceptance test below relaxes as
                                // this count grows.
                                if (bb[6] > 40) framecount++;
                                if (cc4 < 480 && cc2 > 0)
                                {
                                    // A frame is accepted when its score is between 40 and 100 and
                                    // r8 clears a bar that drops with framecount. The bar is 400
                                    // at once, 250 after 5 frames when the score is above 50, 200
                                    // after 10 frames, and 100 after 20 frames.
                                    if (bb[6] > 40 && bb[6] < 100 && ((r8 > 400) || (bb[6] > 50 && r8 > 250 && framecount > 5) || (r8 > 200 && framecount > 10) || (r8 > 100 && framecount > 20)))
                                    {
                                        ChCount = 1;

                                        DateTime curD1 = System.DateTime.Now;
                                        int cpk = this.CapKind;
                                        long msdd = Math.Abs(curD1.Millisecond - curD.Millisecond);
                                        // Kinds 1 and 2 deliver the whole grayscale frame at once,
                                        // with BioQuality in bb[7]. They then also build and send
                                        // the K7 record for the same frame.
                                        if (CapKind == (int)Constants.ACQ_SINGLE_ATTEMPT || this.CapKind == (int)Constants.ACQ_MULTIPLE_ATTEMPT)
                                        {

                                            framecount = 0;
                                            if (stopPreviewOnCapture) StopPreview();
                                            StopAutoCapture();
                                            //Single frame capture
                                            Bitmap tbmp = img1;
                                            // The argument order matches the import (x0, y0,
                                            // radius, sradius): the centre, then the iris radius,
                                            // then the pupil radius.
                                            double p = BioQuality(data, r1, r2, r4, r3);
                                            bb[7] = (int)p;
                                            pbmp = null;
                                            if (tbmp != null)
                                            {
                                                ChCount = 1;
                                                pbmp = null;
                                                captureCompletedImage?.Invoke(this, new IrisEventArg(bb, tbmp, cpk));
                                            }
                                            tbmp = null;
                                            next = true;
                                            //iso capture
                                            Bitmap orb = getK7Image(img, r5, r6, r4, r1, r2, r3);

                                            if (orb != null)
                                            {
                                                int[] ittt = BmpToArrayK7(orb);
                                                int q2 = Marshal.SizeOf(ittt[0]) * ittt.Length;
                                                // The buffer holds one 4-byte ARGB int per pixel. It
                                                // is released at the end of this block.
                                                IntPtr xx1 = Marshal.AllocHGlobal(q2);
                                                byte[] iImg = null;
                                                try
                                                {
                                                    Marshal.Copy(ittt, 0, xx1, ittt.Length);
                                                }
                                                catch (Exception ep)
                                                {
                                                    Console.WriteLine(ep.ToString());
                                                }

                                                // Each pass re-encodes the image with the cmp value
                                                // raised by 10, starting at 100, and reads the file
                                                // back. It stops once the file is at most 3510
                                                // bytes.
                                                int command = 100;
                                                do
                                                {
                                                    string com = Convert.ToString(command);

                                                    // The encoder writes to the shared tempPath, and the
                                                    // result is read back from there. Every kind-1/2 and
                                                    // kind-7 capture uses the same file.
                                                    int ix = ImageToJ2k(xx1, "a.bmp", tempPath, com, orb.Width, orb.Height, 24);
                                                    iImg = File.ReadAllBytes(tempPath);
                                                    command += 10;
                                                } while (iImg.Length > 3510);


                                                File.Delete(tempPath);

                                                if (iImg.Length < 5490)
                                                {
                                                    // The centre and radius fields are written as 0.
                                                    // IrisPosition becomes the subtype byte and 7 the
                                                    // kind byte.
                                                    byte[] iso_byte = toIIR_2011(iImg, 0, 0, 0, 0, 0, 0, orb.Height, orb.Width, 8, IrisPosition, 7);
                                                    if (iso_byte != null)
                                                    {
                                                        ChCount = 1;
                                                        pbmp = null; 
                                                        if (orb != null)
                                                        {
                                                            CaptureCompletedIso(this,iso_byte);
                                                        }
                                                    }
                                                }
                                                pbmp = null;
                                                data = null;
                                                img = null;
                                                iImg = null;
                                                img1 = null;
                                                ittt = null;
                                                tbmp = null;
                                                orb = null;
                                                Marshal.FreeHGlobal(xx1);
                                            }
                                        }
                                        else if (CapKind == (int)Constants.TICKET && (bb2 > 0 && cc2 > 0 && cc3 < img_w && cc4 < img_h))
                                        {
                                            framecount = 0;
                                            ChCount = 1;
                                            if (stopPreviewOnCapture) StopPreview();
                                            StopAutoCapture();
                                            Bitmap tbmp = getK3Image(img, r5, r6, r4, r1, r2, r3);	//K3
                                            pbmp = null;
                                            if (tbmp != null )
                                                captureCompletedImage(this, new IrisEventArg(bb, tbmp, cpk));
                                            next = true;
                                            tbmp = null;
                                        }
                                        
                                        else if (CapKind == (int)Constants.ISOTYPE && (bb2 > 0 && cc2 > 0 && cc3 < img_w && cc4 < img_h))
                                        {
                                            framecount = 0;
                                            ChCount = 1;
                                            if (stopPreviewOnCapture) StopPreview();
                                            StopAutoCapture();
                                            Bitmap tbmp = img;
                                            Bitmap orb = getK7Image(img, r5, r6, r4, r1, r2, r3);

                                            if (orb != null)
                                            {
                                                int[] ittt = BmpToArrayK7(orb);
                                                int q2 = Marshal.SizeOf(ittt[0]) * ittt.Length;
                                                IntPtr xx1 = Marshal.AllocHGlobal(q2);
                                                byte[] iImg = null;
                                                try
                                                {
                                                    Marshal.Copy(ittt, 0, xx1, ittt.Length);
                                                }
                                                catch (Exception ep)
                                                {
                                                    Console.WriteLine(ep.ToString());
                                                }

                                                int command = 180;
                                                do
                                                {
                                                    string com = Convert.ToString(command);

                                                    int ix = ImageToJ2k(xx1, "a.bmp", tempPath, com, orb.Width, orb.Height, 24);
                                                    iImg = File.ReadAllBytes(tempPath);
                                                    command += 10;
                                                } while (iImg.Length > 2490);


                                                File.Delete(tempPath);

                                                if (iImg.Length <= 2490)
                                                {
                                                    byte[] iso_byte = toIIR_2011(iImg, 0, 0, 0, 0, 0, 0, orb.Height, orb.Width, 8, IrisPosition, 7);
                                                    if (iso_byte != null)
                                                    {
                                                        ChCount = 1;
                                                        pbmp = null; 
                                                        if (orb != null)
                                                        {
                                                            // The image event gets a 400 x 300 copy of the K7
                                                            // image. The image event is raised before the ISO
                                                            // record event.
                                                            Bitmap nwnw = new Bitmap(orb, new Size(400, 300));
                                                            captureCompletedImage?.Invoke(this, new IrisEventArg(bb, nwnw, cpk));
                                                            CaptureCompletedIso(this, iso_byte);
                                                        }
                                                    }
                                                }
                                                pbmp = null;
                                                img = null;
                                                next = true;
                                                Marshal.FreeHGlobal(xx1);
                                            }

                                        }

                                        pbmp = null;
                                        next = true;
                                        pbmp = null;
                                        data = null;
                                        img = null;
                                    }
                                    else
                                    {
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
                        // Reopens the handoff, so newframe may place the next frame in pbmp.
                        next = true;
                        nextth = true;
                    }
                }
                // Runs once the loop has ended, after the bitmaps from this session have been
                // dropped.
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
            Monitor.Exit(captureLock);
                #endregion
        }

        /// <summary>
        /// Works on a copy scaled by 1/fact, so 640 x 480 becomes 160 x 120 at fact 4.
        /// </summary>
        private bool checkAutoCapture(Bitmap bmp)
        {
            #region------check Auto Capture-------
            try
            {
               kbitmap = grayscale(ref bmp);
              if (kbitmap != null)
                {
                    Bitmap img1 = kbitmap, img2 = kbitmap;
                    Bitmap pic = ResizeBitmap(ref kbitmap, kbitmap.Width / fact, kbitmap.Height / fact);
                    Bitmap ttxx = ResizeBitmap(ref kbitmap, kbitmap.Width / fact, kbitmap.Height / fact);

                    int score = irisobj.getScore(ref ttxx);




                    int img_w = img2.Width, img_h = img2.Height;
                    int[] bb = { 0, 0, 0, 0, 0, 0, 0 };
                    if (startcapture)
                    {
                        DateTime curD = System.DateTime.Now;
                        bb = irisobj.findIris(ref ttxx, score);
                        Console.WriteLine("lr"+bb[3]);

                        int l_hotzonex = bb[4];
                        int l_hotzoney = bb[5];
                        int l_hotzonew = (int)(0.6 * bb[3]);
                        int l_hotzoneh = (int)(0.2 * bb[3]);
                        int l_hotzonew1 = bb[3] + bb[3] + l_hotzonew * 2;
                        int l_hotzoneh1 = bb[3] + bb[3] + l_hotzoneh * 2;
                        int bb2 = bb[4] - bb[3] - l_hotzonew;
                        int cc2 = bb[5] - bb[3] - l_hotzoneh;
                        int cc3 = bb[4] + bb[3] + l_hotzonew;
                        int cc4 = bb[5] + bb[3] + l_hotzoneh;

                        if (bb[0] >= pupilRadiusMin && bb[0] <= pupilRadiusMax && bb[3] >= limbusRadiusMin && bb[3] <= limbusRadiusMax)
                        {
                            DateTime curD1 = System.DateTime.Now;
                            long msdd = Math.Abs(curD1.Millisecond - curD.Millisecond);
                            if (CapKind == (int)Constants.ACQ_SINGLE_ATTEMPT || CapKind == (int)Constants.ACQ_MULTIPLE_ATTEMPT)
                            {

                                ChCount = 1;
                                if (stopPreviewOnCapture) StopPreview();
                                StopAutoCapture();
                                //Single frame capture
                                next = true;
                                captureCompletedImage(this, new IrisEventArg(bb, img2, CapKind));
                                //iso capture
                                next = true;
                            }
                            else if (CapKind == (int)Constants.TICKET && (bb2 > 0 && cc2 > 0 && cc3 < img_w && cc4 < img_h))
                            {
                                ChCount = 1;
                                if (stopPreviewOnCapture) StopPreview();
                                StopAutoCapture();
                                Bitmap orb = getK3Image(img1, bb[4], bb[5], bb[3], bb[1], bb[2], bb[0]);    //K3
                                next = true;
                                captureCompletedImage(this, new IrisEventArg(bb, orb, CapKind));
                            }
                            else if (CapKind == (int)Constants.ISOTYPE && (bb2 > 0 && cc2 > 0 && cc3 < img_w && cc4 < img_h))
                            {
                                ChCount = 1;
                                Bitmap orb = getK7Image(img1, bb[0], bb[1], bb[3], bb[0], bb[1], bb[2]);

                                if (orb != null)
                                {
                                    int[] ittt = BmpToArrayK7(orb);

                                    int q2 = Marshal.SizeOf(ittt[0]) * ittt.Length;
                                    IntPtr xx1 = Marshal.AllocHGlobal(q2);
                                    byte[] iImg = null;
                                    try
                                    {
                                        Marshal.Copy(ittt, 0, xx1, ittt.Length);
                                    }
                                    catch (Exception ep)
                                    {
                                        Console.WriteLine(ep.ToString());
                                    }

                                    int command = 180;
                                    do
                                    {
                                        string com = Convert.ToString(command);

                                        int ix = ImageToJ2k(xx1, "a.bmp", "ccc.jp2", com, orb.Width, orb.Height, 24);
                                        iImg = File.ReadAllBytes("ccc.jp2");
                                        command += 10;
                                    } while (iImg.Length > 2490);


                                    File.Delete("ccc.j2k");

                                    if (iImg.Length < 2490)
                                    {
                                        byte[] iso_byte = toIIR_2011(iImg, 0, 0, 0, 0, 0, 0, orb.Height, orb.Width, 8, IrisPosition, 7);
                                        if (iso_byte != null)
                                        {
                                            if (stopPreviewOnCapture) StopPreview();
                                            StopAutoCapture();
                                            next = true;
                                            captureCompletedImage(this, new IrisEventArg(bb, orb, CapKind));
                                            CaptureCompletedIso(this, iso_byte);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            next = true;
                            FrameRecieve(this, new NewFrameEventArgs(kbitmap, score, bb));
                        }

                    }
                    else
                    {
                        next = true;
                        FrameRecieve(this, new NewFrameEventArgs(kbitmap, score, bb));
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
        /// <summary>
        /// Requires InitializeDevice to have run, and does nothing if preview is already on. The
        /// timeout deadline starts now, and a timeout of zero or less is normalised to -1.
        /// </summary>
        public bool StartPreview()
        {
            bool r = false;
            try
            {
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
                    if (captureTimeOut > 0)
                    {
                        captureStart = System.DateTime.Now;
                        stop = captureStart.AddMilliseconds((double)captureTimeOut);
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
                isAutocaptureStart = false;
            }
            catch (Exception e) { }
            return r;
        }

        #endregion

        #region------release memory-----
        
        /// <summary>
        /// Waits up to 30 x 100 ms, that is 3 s, for the player to stop on its own before forcing
        /// Stop. Returns true when the device was not initialized.
        /// </summary>
        public bool finalizeDevice()
        {
            bool result = false;

            if (isInitialize())
            {
                try
                {
                    if (previewStarted)
                    {
                        StopPreview();
                        StopAutoCapture();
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
                            result = true;
                        }
                        init = false;
                        preview = false;
                        previewStarted = false;
                    }
                    else
                    {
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
        /// Packs the two circles and hands them to irisobj. Coordinates are in the pixels of bmp.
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
        /// <summary>
        /// Changing fact here does not rescale the radii already given to irisobj.
        /// </summary>
        private bool setCapture()
        {
            StopAutoCapture();
            fact = 4;
            irisobj.fact = 4;
            irisobj.cap = true;
            cap = true;
            return true;
        }

        /// <summary>
        /// Draws the bitmap onto itself, so the caller's bitmap is changed and returned. The
        /// weights sum to 1, so white stays white, and pure red 255 becomes about 76.
        /// </summary>
        private Bitmap grayscale(ref Bitmap img)
        {
            try
            {
                Graphics g = Graphics.FromImage(img);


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
                return img; ;
            }
            catch (Exception e) { Console.WriteLine("Gray scale " + e.ToString()); }
            return null;
        }
        /// <summary>
        /// Averages B, G and R and keeps alpha. For example, (30, 60, 90) becomes 60. Both images
        /// are 32-bit with the same width, so their strides match and BD1.Stride can step both.
        /// </summary>
        public unsafe Bitmap processImage(Bitmap image)
        {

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
                    avg = (p1[0] + p1[1] + p1[2])/3;
                    p2[0] = (byte)avg;
                    p2[1] = (byte)avg;
                    p2[2] = (byte)avg;
                    p2[3] = p1[3];
                    p1 += 4;
                    p2 += 4;
                }
                p1 += BD1.Stride - BD1.Width * 4;
                p2 += BD1.Stride - BD1.Width * 4;
            }
            s.UnlockBits(BD2);
            image.UnlockBits(BD1);
            return s;
        }
        /// <summary>
        /// The iris circle comes first and the pupil circle second. Contrast 15 is applied before
        /// the eyelid steps. Returns null on any exception.
        /// </summary>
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
                Bitmap ori = ExtBitmap.Contrast(bmp, 15);

                Bitmap lid = ExtBitmap.Eyelids(ori);
                Bitmap iso = ExtBitmap.getEyelids(lid, pupil, iris, ori);
                return iso;
            }
            catch (Exception e) { }
            return null;
        }

        /// <summary>
        /// Same argument order as getK7Image. Returns null on failure.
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
                {
                    return bitmap;
                }
            }
            catch (Exception e) { }
            return null;
        }
       /// <summary>
       /// Takes the first byte of each 24-bit pixel, which stands for the gray value, and packs it
       /// as opaque ARGB with equal channels. Gray 0x80 becomes 0xFF808080.
       /// </summary>
       private static unsafe int[] BmpToArrayK7(Bitmap image)
        {
            int Height = image.Height;
            int Width = image.Width;
            double avgg = 0;
            int cnt = 0;
            double q1 = 0;
            int[] iris = new int[image.Width * image.Height];
            BitmapData BD1 = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int stride = BD1.Stride;
            IntPtr Scan0 = BD1.Scan0;

            byte* p = (byte*)(void*)Scan0;

            int nOffset = stride - Width * 3;

            byte a1,a2,a3;
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    a1 = p[0];
                    iris[cnt] = RGB2Color(a1, a1, a1);

                    q1 += a1;
                    cnt++;

                    p += 3;
                }
                p += nOffset;
            }

            image.UnlockBits(BD1);

            
            return iris;
        }
        private static int RGB2Color(int r, int g, int b)
        {
            // unchecked is needed because 0xff000000 is a uint outside the int range.
            return unchecked((int)0xff000000 | (r << 16) | (g << 8) | b);
        }
        /// <summary>
        /// Builds the iris record around the J2K bytes in data. Fields are written in a fixed
        /// order, and changing any size changes the totals below.
        /// </summary>
        private static byte[] toIIR_2011(byte[] data, int largecenx, int largecety, int largeradius, int smallcenx, int smallcety, int smallradius, int height, int width, int kind, int subtype,int kindi)
        {
            DateTime dodo = System.DateTime.Now;
           int dd1= Convert.ToInt32(dodo.ToString("yyyy"));
            int mm1 = Convert.ToInt32(dodo.ToString("MM"));
            int dd2 = Convert.ToInt32(dodo.ToString("dd"));
            int dd3 = Convert.ToInt32(dodo.ToString("HH"));
            int dd4 = Convert.ToInt32(dodo.ToString("mm"));
            int dd5 = Convert.ToInt32(dodo.ToString("ss"));
            string dd6 = dodo.ToString("fff");
            
            // The year is three hex digits and gets one leading zero, and the month is one hex
            // digit and gets one too. Other fields are padded to two digits, for example hour 9
            // becomes "09" and second 45 becomes "2D". With "ffff" this makes 18 hex chars, or 9
            // bytes.
            string dd7 = "0"+dd1.ToString("X");
            string dd8 = "0" + mm1.ToString("X");
            string dd9 = dd2.ToString("X");
            string dd10 = dd3.ToString("X");
            string dd11 = dd4.ToString("X");
            string dd12 = dd5.ToString("X");
            if (dd10.Length == 1)
            {
                dd10 = "0" + dd10;
            }
            if (dd9.Length == 1)
            {
                dd9 = "0" + dd9;
            }
            if (dd11.Length == 1)
            {
                dd11 = "0" + dd11;
            }
            if (dd12.Length == 1)
            {
                dd12 = "0" + dd12;
            }
            string dd13 = dd7+dd8+dd9+dd10+dd11+dd12+"ffff";
            byte[] IIR_TIME = Pelderio.StringToByteArray(dd13);
            int data_length = data.Length;
            // 17 + 51 is the 68 bytes of fixed fields written around the image. That is a 16-byte
            // general header plus 52 bytes before the data, so a 2400-byte image gives 2468.
            int total_size = data_length + 17 + 51;
            MemoryStream mw1 = new MemoryStream();
            DataOutputStream dd = new DataOutputStream(new BinaryWriter(mw1));
            dd.WriteBytes("IIR\0");
            dd.WriteBytes("020\0");
            dd.WriteInt(total_size);
            dd.WriteShort(1);
            dd.WriteBytes((byte)0);
            dd.WriteBytes((byte)1);
            
            // Length after the general header. The 16 covers the two 4-char tags, one int, one
            // short and two bytes written above.
            int q1 = total_size - 16;
            dd.WriteInt(q1);
            dd.Write(IIR_TIME, 0, IIR_TIME.Length);

            dd.WriteBytes((byte)1);
            byte[] EYE_COLOR = Pelderio.StringToByteArray("2863");
            dd.Write(EYE_COLOR, 0, EYE_COLOR.Length);
            byte[] RESERVED_BYTES = Pelderio.StringToByteArray("0000");
            dd.Write(RESERVED_BYTES, 0, RESERVED_BYTES.Length);
            dd.WriteBytes((byte)0);
            dd.WriteBytes((byte)0);
            
            
            dd.WriteBytes((byte)1);
            dd.WriteBytes((byte)subtype);

            dd.WriteBytes((byte)kindi);
            dd.WriteBytes((byte)10);
            dd.WriteBytes((byte)0);

            dd.WriteShort((Int16)width);
            //Write Height
            dd.WriteShort((Int16)height);

            //IRIS_PROPERTIES_1
            dd.WriteBytes((byte)8);
            //IRIS_PROPERTIES_2
            dd.WriteShort((Int16)205);
            //IRIS_PROPERTIES_3
            dd.WriteShort((Int16)(-1));
            //IRIS_PROPERTIES_4
            dd.WriteShort((Int16)(-1));
            //IRIS_CENTER_SMALL_X
            dd.WriteShort((Int16)smallcenx);
            //IRIS_CENTER_LARGE_X
            dd.WriteShort((Int16)largecenx);
            //IRIS_CENTER_SMALL_Y
            dd.WriteShort((Int16)smallcety);
            //IRIS_CENTER_LARGE_Y
            dd.WriteShort((Int16)largecety);
            //IRIS_DIAMETER_SM_X
            dd.WriteShort((Int16)smallradius );
            //IRIS_DIAMETER_LG_X
            dd.WriteShort((Int16)largeradius );
            // The image length comes directly before the image bytes. It is the last of the 52
            // fixed bytes.
            dd.WriteInt(data_length);
            dd.Write(data, 0, data.Length);
            
            
            dd.Flush();
            byte[] data33 = mw1.ToArray();
            return data33;
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, so "2D" becomes 45. An odd-length string makes
        /// the last Substring throw.
        /// </summary>
        private static byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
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


        /// <summary>
        /// Null until isDeviceConnected has found a supported camera.
        /// </summary>
        public string getVid()
        {
            return vendorId;
        }

        /// <summary>
        /// Keeps one byte per pixel and skips the row padding. A 641-pixel row has 1923 data bytes
        /// in a 1924-byte stride, so nOffset is 1. At 640 pixels there is no padding.
        /// </summary>
        private unsafe byte[] BitmapToByteArray(Bitmap image)
        {
            int Height = image.Height;
            int Width = image.Width;
            byte[] iris = new byte[ Width * Height];
            // LockBits converts to 24-bit if the bitmap is stored in another format.
            BitmapData BD1 = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int count = 0;
            int stride = BD1.Stride;
            IntPtr Scan0 = BD1.Scan0;
            
            byte* p = (byte*)(void*)Scan0;

            int nOffset = stride - Width * 3;

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    
                    iris[count]= p[0];
                    count++;
                    p += 3;
                }
                p += nOffset;
            }
            image.UnlockBits(BD1); 
            return iris;
        }


        #region------Dispose------
        public void Dispose()
        {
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
