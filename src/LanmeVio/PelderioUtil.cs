/*
 * Defines integer status codes for iris capture results and maps each one to a message text.
 * getErrorString switches over all thirteen constants. A code not among them reaches the default
 * case and yields an empty string. LanmeVioHandler passes CaptTimeOut and its text to its caller
 * when a capture times out.
 */
using System;

namespace LanmeVio
{
    public class PelderioUtil
    {
        /// <summary>
        /// Failure codes run from -1 to -10, plus -999 for unknown, while the two detection
        /// conditions are positive. 0 is what the handler sends for success and has no text here.
        /// Every value must stay distinct, because duplicate case labels in getErrorString would
        /// not compile.
        /// </summary>
        public const Int32 CaptTimeOut = -10; //CaptureTimeout
        public const Int32 IrisNotDetected = 1;
        public const Int32 captureDistance = 2;
        public const Int32 unknown = -999;
        public const Int32 deviceNotFound = -1;
        public const Int32 initfail = -2;
        public const Int32 spfail = -3;
        public const Int32 stpfail = -4;
        public const Int32 sacfail = -5;
        public const Int32 stacfail = -6;
        public const Int32 Extracfail = -7;
        public const Int32 Isofail = -8;
        public const Int32 finalizefail = -9;

        public static String getErrorString(int code)
        {
            // Starting from an empty string means unlisted codes such as 0 or 3 return "" rather
            // than null.
            String text = "";
            try
            {
                switch (code)
                {
                    case unknown:
                        text = "Unknown Error";
                        break;
                    case deviceNotFound:
                        text = "Pelderio Device Not Found";
                        break;
                    case initfail:
                        text = "Device Initialize Failed";
                        break;
                    case spfail:
                        text = "Start Preview failed";
                        break;
                    case stpfail:
                        text = "Stop Preview Failed";
                        break;
                    case sacfail:
                        text = "Start Autocapture failed";
                        break;
                    case stacfail:
                        text = "Stop Autocapture Failed";
                        break;
                    case Extracfail:
                        text = "Iris Image Extraction Failed";
                        break;
                    case Isofail:
                        text = "ISO Image Extraction failed";
                        break;
                    case finalizefail:
                        text = "Device finalize failed";
                        break;
                    case CaptTimeOut:
                        text = "Capture Timeout";
                        break;
                    case IrisNotDetected:
                        text = "Iris Not Detected";
                        break;
                    case captureDistance:
                        text = "Capture Distance Error";
                        break;
                    default:
                        break;
                }
            }
            catch(Exception ex)
            {
                // This overload treats the first argument as a format string, so only "Pelderio" is
                // printed.
                Console.WriteLine("Pelderio", "getError String "+ex.ToString());
            }
            return text;
        }
    }
}
