/*
 * Reports whether a matching video input device is present and, if so, returns fixed name,
 * resolution and size strings. isDeviceConnected enumerates DirectShow video input devices and
 * checks each moniker string for one of three vid and pid fragments. Each getter calls
 * isDeviceConnected again and, on success, stores a fixed string in its field. Because that field
 * is never cleared, a value once set is still returned after the device disappears. A
 * PelderioException from the check is caught in each getter, which then returns whatever the field
 * already holds.
 */
using System;
using System.Windows.Forms;
using AForge.Core;
using AForge.Video.DirectShow;

namespace LanmeVio
{
    public class DeviceInfo
    {
        int dd;
        string vidpid = "vid_18ec&pid_3366&mi_00";
        string vidpid1 = "vid_18ec&pid_3399&mi_00";
        string vidpid2 = "vid_1871&pid_0d01&mi_00";

        private string str;
        private string name;
        private string resolution;
        private string height;
        private string width;


        ComboBox comboBox1 = new ComboBox();   

        public DeviceInfo()
        {

        }
        /// <summary>
        /// True when a video input device's moniker holds one of the three vid and pid fragments.
        /// </summary>
        public Boolean isDeviceConnected()
        {
            
                Boolean connected = false;
            try
            {
                FilterInfoCollection videodevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                // The loop does not stop at the first match. connected can only turn from false to
                // true, so any one matching device among several is enough.
                for (int i = 0; i < videodevices.Count; i++)
                {
                    string moniker = videodevices[i].MonikerString;
                    if (moniker.Contains(vidpid) || moniker.Contains(vidpid1) || moniker.Contains(vidpid2))
                        connected = true;
                }
            }
            catch (Exception)
            {

                // Any exception raised while building or reading the device collection is replaced
                // by this PelderioException. Callers therefore see an exception, not false.
                throw new PelderioException("D100 ", " brameRix Iris Scanner not found.");
            }
            return connected;
        }

        public string getName()
        {
            try
            {

                // While isDeviceConnected returns false, name stays null and this returns null.
                if (isDeviceConnected())
                {
                    name= "brameRix Iris Scanner (Model: EPI-1000)";
                }
            }

            catch (PelderioException)
            {
                 new PelderioException("D100 ", " brameRix Iris Scanner not found.");
            }
            return name;
        }

        /// <summary>
        /// Returns "640 X 480" once a device has been seen and null before that. getHeight and
        /// getWidth return the same figures as the separate strings "480" and "640".
        /// </summary>
        public string Resolution()
        {
            try
            {
                if (isDeviceConnected())
                {
                    resolution = "640 X 480";
                }
            }

            catch (PelderioException)
            {
                new PelderioException("D100 ", " brameRix Iris Scanner not found.");
            }
            return resolution;
        }

        public string getHeight()
        {
            try
            {
                if (isDeviceConnected())
                {
                    height = "480";
                }
            }
            catch (PelderioException)
            {
                new PelderioException("D100 ", " brameRix Iris Scanner not found.");
            }
            return height;
        }
        public string getWidth()
        {
            try
            {
                if (isDeviceConnected())
                {
                    width = "640";
                }
            }
            catch (PelderioException)
            {
                new PelderioException("D100 ", " brameRix Iris Scanner not found.");
            }
            return width;
        }
    }
}
