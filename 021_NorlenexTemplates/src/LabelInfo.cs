/*
 * Holds the printing settings and metadata of one label on top of the base Document, and reports
 * changes through INotifyPropertyChanged so bound views can refresh. Every notifying property
 * stores its value and then raises PropertyChanged with its own name. It does not compare against
 * the old value, so assigning the same value still notifies. A label can nest further LabelInfo
 * objects in Paragraphs.
 */
namespace Norlenex.Templates
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Norlenex.Templates.Cloud;
    using norlenex.Util;
    using Norlenex.Documents;
    using Document = Norlenex.Document.Views.Documents.Document;
    using Norlenex.WebApi.Model;
    using norlenex.Print;

    public class LabelInfo : Document, INotifyPropertyChanged
    {
        public LabelInfo()
            : base()
        {
            // These defaults go through the notifying setters, but no handler can be attached
            // during construction, so nothing is raised. Paragraphs starts as an empty list
            // instead of null, though its setter accepts null later.
            Paragraphs = new List<LabelInfo>();
            PaperGapTye = PaperGapType.white_marks;
            TailDirection = TailDirection.Down;
            IsAutoCut = true;
            // One repeat is the starting value. The setter does not reject 0 or negative values.
            ParagraphRepeatCount = 1;
        }

        /// <summary>
        /// Unlike the properties below, this auto-property raises no PropertyChanged, so bound
        /// views do not see changes to it.
        /// </summary>
        public ClientType ClientType { get; set; }

        string seriesID;
        public string SeriesID
        {
            get
            {
                return seriesID;
            }
            set
            {
                seriesID = value;
                // The string passed must match the property name exactly for bindings to update.
                // Renaming any property in this class means changing its string as well.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SeriesID"));
            }
        }

        string driverName;
        public string DriverName
        {
            get
            {
                return driverName;
            }
            set
            {
                driverName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DriverName"));
            }
        }

        /// <summary>
        /// Offsets are plain doubles, stored with no range check or unit conversion here.
        /// </summary>
        double offsetX;
        public double OffsetX
        {
            get
            {
                return offsetX;
            }
            set
            {
                offsetX = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OffsetX"));
            }
        }

        double offsetY;
        public double OffsetY
        {
            get
            {
                return offsetY;
            }
            set
            {
                offsetY = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OffsetY"));
            }
        }

        PrintDirection printDirection;
        public PrintDirection PrintDirection
        {
            get
            {
                return printDirection;
            }
            set
            {
                printDirection = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrintDirection"));
            }
        }

        /// <summary>
        /// The event name "PaperGapTye" follows the property's own spelling, which bindings rely
        /// on.
        /// </summary>
        PaperGapType paperGapTye;
        public PaperGapType PaperGapTye
        {
            get
            {
                return paperGapTye;
            }
            set
            {
                paperGapTye = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PaperGapTye"));
            }
        }

        /// <summary>
        /// Speed and density are stored as given, and this class enforces no limits on them.
        /// </summary>
        int printSpeed;
        public int PrintSpeed
        {
            get
            {
                return printSpeed;
            }
            set
            {
                printSpeed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrintSpeed"));
            }
        }

        int printDensity;
        public int PrintDensity
        {
            get
            {
                return printDensity;
            }
            set
            {
                printDensity = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrintDensity"));
            }
        }

        MirrorType mirrorType;
        public MirrorType MirrorType
        {
            get
            {
                return mirrorType;
            }
            set
            {
                mirrorType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MirrorType"));
            }
        }

        int orderIndex;
        public int OrderIndex
        {
            get
            {
                return orderIndex;
            }
            set
            {
                orderIndex = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderIndex"));
            }
        }

        /// <summary>
        /// Both times are kept as strings and are not parsed or validated here.
        /// </summary>
        string createTime;
        public string CreateTime
        {
            get
            {
                return createTime;
            }
            set
            {
                createTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CreateTime"));
            }
        }

        string updateTime;
        public string UpdateTime
        {
            get
            {
                return updateTime;
            }
            set
            {
                updateTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime"));
            }
        }

        string backgroundImage;
        public string BackgroundImage
        {
            get
            {
                return backgroundImage;
            }
            set
            {
                backgroundImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackgroundImage"));
            }
        }

        /// <summary>
        /// PreviewImage and PreviewImageBase64 are separate fields, and setting one does not update
        /// the other.
        /// </summary>
        string previewImage;
        public string PreviewImage
        {
            get
            {
                return previewImage;
            }
            set
            {
                previewImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewImage"));
            }
        }

        string previewImageBase64;
        public string PreviewImageBase64
        {
            get
            {
                return previewImageBase64;
            }
            set
            {
                previewImageBase64 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewImageBase64"));
            }
        }

        string filePath;
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FilePath"));
            }
        }

        PrintAndCarvingState printAndCarvingState;
        public PrintAndCarvingState PrintAndCarvingState
        {
            get
            {
                return printAndCarvingState;
            }
            set
            {
                printAndCarvingState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrintAndCarvingState"));
            }
        }

        /// <summary>
        /// Starts as true from the constructor, while the other value properties start at their
        /// type defaults.
        /// </summary>
        bool isAutoCut;
        public bool IsAutoCut
        {
            get
            {
                return isAutoCut;
            }
            set
            {
                isAutoCut = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAutoCut"));
            }
        }

        /// <summary>
        /// Only replacing the RFIDElement raises an event. Changes made inside the existing element
        /// are not reported by this class.
        /// </summary>
        RFIDElement rFID;
        public RFIDElement RFID
        {
            get
            {
                return rFID;
            }
            set
            {
                rFID = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RFID"));
            }
        }

        /// <summary>
        /// AdaptationModel and ArrayModel are free strings, and no format is checked here.
        /// </summary>
        string adaptationModel;
        public string AdaptationModel
        {
            get
            {
                return adaptationModel;
            }
            set
            {
                adaptationModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AdaptationModel"));
            }
        }

        string arrayModel;
        public string ArrayModel
        {
            get
            {
                return arrayModel;
            }
            set
            {
                arrayModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ArrayModel"));
            }
        }

        /// <summary>
        /// Holds only the spec id; this class does not load the spec itself.
        /// </summary>
        string tubeConsumablesSpecId;
        public string TubeConsumablesSpecId
        {
            get
            {
                return tubeConsumablesSpecId;
            }
            set
            {
                tubeConsumablesSpecId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TubeConsumablesSpecId"));
            }
        }

        /// <summary>
        /// Adding to or removing from the list raises no PropertyChanged; only assigning a new list
        /// does.
        /// </summary>
        List<LabelInfo> paragraphs;
        public List<LabelInfo> Paragraphs
        {
            get
            {
                return paragraphs;
            }
            set
            {
                paragraphs = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Paragraphs"));
            }
        }


       
        int paragraphRepeatCount;
        public int ParagraphRepeatCount 
        {
            get
            {
                return paragraphRepeatCount;
            }
            set
            {
                paragraphRepeatCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ParagraphRepeatCount"));
            }
        }


        double upLowBlankArea;
        public double UpLowBlankArea
        {
            get
            {
                return upLowBlankArea;
            }
            set
            {
                upLowBlankArea = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpLowBlankArea"));
            }
        }

        /// <summary>
        /// Reading Version has a side effect. A blank base value is replaced by "1" and kept, so
        /// the first read on a new label stores version 1 in the base Document.
        /// </summary>
        public override string Version
        {
            get
            {
                if (string.IsNullOrWhiteSpace(base.Version))
                    base.Version = "1";
                return base.Version;
            }
            set
            {
                base.Version = value;
            }
        }


        /// <summary>
        /// Raised by each notifying setter with this label as sender. It is null while no handler
        /// is attached, which is why every setter uses ?. to invoke it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
