// Stand-in for the DirectShow device list of AForge.Video.DirectShow: neither DirectShow nor the
// USB scanner exists here. When STANDIN_CAMERA names a picture file, the video input devices are
// one stand-in scanner (see VideoCaptureDevice); otherwise there are none.
using System;
using System.Collections.Generic;
using System.IO;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        /// <summary>
        /// DirectShow's category of video input devices.
        /// </summary>
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        private string moniker;

        internal FilterInfo(string moniker)
        {
            this.moniker = moniker;
        }

        public string MonikerString
        {
            get { return moniker; }
        }
    }

    public class FilterInfoCollection
    {
        /// <summary>
        /// The scanner's USB device path, with its vid and pid.
        /// </summary>
        private const string ScannerMoniker = @"@device:pnp:\\?\usb#vid_1871&pid_0d01&mi_00#6&2c1f3a5b&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";

        private List<FilterInfo> filters = new List<FilterInfo>();

        public FilterInfoCollection(Guid category)
        {
            string picture = Environment.GetEnvironmentVariable("STANDIN_CAMERA");
            if (category == FilterCategory.VideoInputDevice && !String.IsNullOrEmpty(picture) && File.Exists(picture))
            {
                filters.Add(new FilterInfo(ScannerMoniker));
            }
        }

        public int Count
        {
            get { return filters.Count; }
        }

        public FilterInfo this[int index]
        {
            get { return filters[index]; }
        }
    }
}
