/*
 * Models a PT66-series ESC printer whose pixel density and vertical offset depend on a version
 * string read from the device over USB. InitializeDefaultProperty sets fixed defaults and then
 * queries the version once. If that query gets no reply, needCheckVersion stays true and the query
 * is retried at the start of each print task. Before every print task the version is read again,
 * and OffsetY is set to 0 only when VersionAnalysis accepts it.
 */
using norlenex.Print.Series;
using norlenex.Util;
using System;
using System.Linq;
using System.Text;

namespace norlenex.Print.Printers
{
    public class PT66DC : ESCPrinter
    {
        /// <summary>
        /// Stays true until a hardware-version reply has been received; OnPrintTaskBegin uses it to
        /// retry CheckHardwareVersion.
        /// </summary>
        bool needCheckVersion = true;
        public PT66DC(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT-66DC";
            DefaultMarginLeft = 2.5;
            DefaultMarginTop = 0;
            DefaultMarginRight = 0;
            IconPath = "avares://norlenex.Print/Images/66.png";
            MaxPrintWidth = 48;
            SeriesType = PrinterSeriesType.PT66Series;
            CheckHardwareVersion();
        }

        protected virtual void CheckHardwareVersion()
        {
            // Clears any bytes left in the read channel so that an older reply is not decoded as
            // the version.
            this.UsbDevice.ClearReadChannel();
            byte[] responses = UsbDevice.WriteAndRead(CustomCommandBytes.GetHardwareVersionCmd, 100);
            // When there is no reply, PixelCountPerMM and Version are left unchanged and
            // needCheckVersion stays true.
            if (responses != null && responses.Length != 0)
            {
                string versionData = Encoding.ASCII.GetString(responses);
                this.Version = versionData;
                needCheckVersion = false;
                if (versionData.Length > 4)
                {
                    this.Version = versionData;
                    // The fifth character of the reply picks the density: "2" gives 11.8 pixels
                    // per mm, and any other character gives 8.
                    if (versionData.Substring(4, 1) == "2")
                    {
                        PixelCountPerMM = 11.8;
                    }
                    else
                    {
                        PixelCountPerMM = 8;
                    }
                }
                else
                {
                    // Replies of four characters or fewer also fall back to 8 pixels per mm.
                    PixelCountPerMM = 8;
                }
            }
        }

        /// <summary>
        /// Sends the version query again on each call. Version is updated only for replies longer
        /// than four characters. OffsetY is changed only when VersionAnalysis returns 0, so for any
        /// other reply it keeps its current value.
        /// </summary>
        protected virtual void SetOffsetYByVersion() 
        {
            this.UsbDevice.ClearReadChannel();
            byte[] responses = UsbDevice.WriteAndRead(CustomCommandBytes.GetHardwareVersionCmd, 100);
            if (responses != null && responses.Length != 0)
            {
                string versionData = Encoding.ASCII.GetString(responses);
                if (versionData.Length > 4)
                {
                    this.Version = versionData;
                    var ver = VersionAnalysis(this.Version);
                    if (ver == 0)
                    {
                        OffsetY = 0;
                    }
                }
            }
        }

        // 4.01.26100
        private int VersionAnalysis(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return -1;
            }

            // Splits the version on '.' and needs at least three parts. It returns 0 when the
            // middle part is above 1, or when the middle part parses and the third part is at
            // least 26100; otherwise it returns -1. Example: "4.01.26100" gives middle 1, which is
            // not above 1, and third 26100 >= 26100, so 0. "4.01.25000" gives -1. The third part
            // must parse as a whole int, so any trailing bytes left in it give -1.
            string firstVersionStr = null;
            string secondVersionStr = string.Empty;
            if (version.Contains('.'))
            {
                var arr = version.Split('.');
                if (arr.Length > 2)
                {
                    firstVersionStr = arr[2];
                    secondVersionStr = arr[1];
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }

            // firstVer holds the middle part (arr[1]). A value above 1 accepts the version without
            // checking the third part.
            if (int.TryParse(secondVersionStr, out var firstVer))
            {
                if (firstVer > 1)
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }

            if (int.TryParse(firstVersionStr, out var ver))
            {
                if (ver >= 26100)
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// The order matters here: retry the density query if it is still missing, then adjust
        /// OffsetY, then let the base class start the task.
        /// </summary>
        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            if (needCheckVersion)
            {
                CheckHardwareVersion();
            }
            SetOffsetYByVersion();
            base.OnPrintTaskBegin(printTask);
        }
    }
}
