/*
 * Reads one argument: a number is looked up as an authentication result code and its text is
 * printed, and anything else is taken as a file name, an iris capture is run and its ISO record is
 * written there. The capture callback and Main meet through a ManualResetEvent: Main starts the
 * capture and blocks until the callback reports completion or an error. Exit codes are 2 for wrong
 * usage, 1 for no device or no capture, and 0 otherwise.
 */
using System;
using System.IO;
using System.Threading;
using LanmeVio;
using UIDAI_Registered_Devices.XML;

namespace Example
{
    /// <summary>
    /// The calling program's part: captures one iris with LanmeVioHandler and writes its ISO record
    /// to the file named on the command line. Given a number instead, prints the text of that
    /// authentication result code.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            int code;
            if (args.Length != 1)
            {
                Console.WriteLine("usage: example.exe ISO-RECORD-FILE | RESULT-CODE");
                return 2;
            }
            // A path that parses as an integer, such as "42", is treated as a result code, so the
            // record file name must not be a bare number.
            if (Int32.TryParse(args[0], out code))
            {
                using (AuthResError errors = new AuthResError())
                    Console.WriteLine(errors.GetErrorInfo(code));
                return 0;
            }

            LanmeVioHandler handler = new LanmeVioHandler(null);
            ManualResetEvent ended = new ManualResetEvent(false);
            int previews = 0;
            bool captured = false;
            // Callbacks with complete false and status 0 are preview frames and are only counted;
            // a nonzero status ends the wait without writing a file.
            handler.CallHandler += (img, height, width, status, errMsg, complete, iso, quality, nfiq) =>
            {
                if (complete)
                {
                    Console.WriteLine("Preview callbacks: " + previews);
                    Console.WriteLine("Captured: " + width + " x " + height + ", quality " + quality + ", ISO record " + iso.Length + " bytes");
                    File.WriteAllBytes(args[0], iso);
                    // Set before ended.Set, so Main sees it once WaitOne returns.
                    captured = true;
                    ended.Set();
                }
                else if (status != 0)
                {
                    Console.WriteLine(errMsg);
                    ended.Set();
                }
                else
                {
                    previews++;
                }
            };

            Console.WriteLine("Device id: " + handler.GetAttachedDeviceID());
            Console.WriteLine("Vendor id: " + handler.GetAttachedDeviceVendorID());
            Console.WriteLine("Make: " + handler.GetDeviceMake());
            Console.WriteLine("Model: " + handler.GetDeviceModel());
            Console.WriteLine("Serial number: " + handler.GetDeviceSerialNumber());
            Console.WriteLine("Type: " + handler.GetDeviceType());

            handler.SetCaptureTimeout(10000);
            if (handler.InitDevice(0) == -1)
            {
                Console.WriteLine(PelderioUtil.getErrorString(PelderioUtil.deviceNotFound));
                return 1;
            }
            handler.BeginCapture();
            ended.WaitOne();
            handler.unInitDevice();
            return captured ? 0 : 1;
        }
    }
}
