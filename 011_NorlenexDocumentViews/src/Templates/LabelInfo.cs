/*
 * Label document that adds printer and layout settings to the base Document and reports changes to
 * them through INotifyPropertyChanged. Each notifying property follows the same pattern: the
 * setter stores the value in its backing field and then raises PropertyChanged with the property's
 * name, whether or not the value changed. ClientType and the overridden Version raise no
 * notification. A label can also hold child LabelInfo paragraphs together with a repeat count.
 */
using norlenex.Print;

using System;
using System.Collections.Generic;
using System.ComponentModel;

using Norlenex.Document.Views.Documents;
using Norlenex.WebApi.Model;
using Norlenex.Documents;

namespace Norlenex.Document.Views.Templates;

public class LabelInfo : Documents.Document, INotifyPropertyChanged
{
    /// <summary>
    /// Sets an empty paragraph list, the Gap paper type, the Up tail direction, auto cut on and a
    /// repeat count of 1. No handler can be attached while the constructor runs, so these setters
    /// raise nothing.
    /// </summary>
    public LabelInfo()
    {
        Paragraphs = [];
        PaperGapTye = PaperGapType.Gap;
        TailDirection = TailDirection.Up;
        IsAutoCut = true;
        ParagraphRepeatCount = 1;
    }
    /// <summary>
    /// Plain auto-property, so changing it raises no PropertyChanged, unlike the properties below.
    /// </summary>
    public ClientType ClientType { get; set; }

    /// <summary>
    /// Backing field that only the SeriesID property reads or writes, so every change goes through
    /// the notifying setter.
    /// </summary>
    private string seriesID;
    public string SeriesID { 
        get => seriesID;
        set
        {
            seriesID = value;
            // The event is raised after the field is stored, so handlers that read SeriesID see
            // the new value. Assigning the same value raises it again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeriesID)));
        }
    }

    private string driverName;
    public string DriverName { 
        get => driverName;
        set
        {
            driverName = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DriverName)));

        }
    }

    /// <summary>
    /// No range check is applied here, so any offset, including a negative one, is stored and
    /// announced.
    /// </summary>
    private double offsetX;
    public double OffsetX { 
        get => offsetX;
        set
        {
            offsetX = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OffsetX)));
        }
    }

    private double offsetY;
    public double OffsetY { 
        get => offsetY;
        set
        {
            offsetY = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OffsetY)));
        }
    }

    private PrintDirection printDirection;
    public PrintDirection PrintDirection { 
        get => printDirection;
        set
        {
            printDirection = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrintDirection)));
        }
    }

    /// <summary>
    /// PaperGapTye keeps this spelling both in the property name and in the name passed to
    /// PropertyChanged, so bindings must use the same spelling.
    /// </summary>
    private PaperGapType paperGapTye;
    public PaperGapType PaperGapTye { 
        get => paperGapTye;
        set
        {
            paperGapTye = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PaperGapTye)));
        }
    }

    /// <summary>
    /// PrintSpeed and PrintDensity are stored as given, with no bounds applied, so zero or negative
    /// values pass through.
    /// </summary>
    private int printSpeed;
    public int PrintSpeed { 
        get => printSpeed;
        set
        {
            printSpeed = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrintSpeed)));
        }
    }

    private int printDensity;
    public int PrintDensity { 
        get => printDensity;
        set
        {
            printDensity = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrintDensity)));
        }
    }

    private MirrorType mirrorType;
    public MirrorType MirrorType { 
        get => mirrorType;
        set
        {
            mirrorType = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MirrorType)));
        }
    }

    private int orderIndex;
    public int OrderIndex { 
        get => orderIndex;
        set
        {
            orderIndex = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderIndex)));
        }
    }

    /// <summary>
    /// CreateTime and UpdateTime are kept as plain strings, and nothing here parses or validates
    /// them.
    /// </summary>
    private string createTime;
    public string CreateTime { 
        get => createTime;
        set
        {
            createTime = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CreateTime)));
        }
    }

    private string updateTime;
    public string UpdateTime { 
        get => updateTime;
        set
        {
            updateTime = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateTime)));
        }
    }

    private string backgroundImage;
    public string BackgroundImage { 
        get => backgroundImage;
        set
        {
            backgroundImage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundImage)));
        }
    }

    /// <summary>
    /// PreviewImage and PreviewImageBase64 are independent fields, and setting one does not update
    /// the other.
    /// </summary>
    private string previewImage;
    public string PreviewImage
    {
        get => previewImage;
        set
        {
            previewImage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PreviewImage)));
        }
    }

    private string previewImageBase64;
    public string PreviewImageBase64
    {
        get => previewImageBase64;
        set
        {
            previewImageBase64 = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PreviewImageBase64)));
        }
    }

    private string filePath;
    public string FilePath
    {
        get => filePath;
        set
        {
            filePath = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilePath)));
        }
    }

    private PrintAndCarvingState printAndCarvingState;
    public PrintAndCarvingState PrintAndCarvingState
    {
        get => printAndCarvingState;
        set
        {
            printAndCarvingState = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrintAndCarvingState)));
        }
    }

    private bool isAutoCut;
    public bool IsAutoCut
    {
        get => isAutoCut;
        set
        {
            isAutoCut = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAutoCut)));
        }
    }

    private string adaptationModel;
    public string AdaptationModel
    {
        get => adaptationModel;
        set
        {
            adaptationModel = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AdaptationModel)));
        }
    }

    private string arrayModel;
    public string ArrayModel
    {
        get => arrayModel;
        set
        {
            arrayModel = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ArrayModel)));
        }
    }

    private string tubeConsumablesSpecId;
    public string TubeConsumablesSpecId
    {
        get => tubeConsumablesSpecId;
        set
        {
            tubeConsumablesSpecId = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TubeConsumablesSpecId)));
        }
    }

    /// <summary>
    /// Child labels are nested LabelInfo instances. Only assigning a new list raises
    /// PropertyChanged; adding to or removing from the current list does not, and the setter also
    /// accepts null.
    /// </summary>
    private List<LabelInfo> paragraphs;
    public List<LabelInfo> Paragraphs
    {
        get => paragraphs;
        set
        {
            paragraphs = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Paragraphs)));
        }
    }

    /// <summary>
    /// Starts at 1 from the constructor and is never clamped, so a count of 0 or a negative count
    /// is stored unchanged.
    /// </summary>
    private int paragraphRepeatCount;
    public int ParagraphRepeatCount
    {
        get => paragraphRepeatCount;
        set
        {
            paragraphRepeatCount = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ParagraphRepeatCount)));
        }
    }

    
    private double upLowBlankArea;
    public double UpLowBlankArea
    {
        get => upLowBlankArea;
        set
        {
            upLowBlankArea = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpLowBlankArea)));
        }
    }

    /// <summary>
    /// When base.Version is null, empty or whitespace, the getter writes "1" into it before
    /// returning, so reading has a side effect. A base value of "" reads back as "1" and stays "1"
    /// afterwards. Setting Version raises no PropertyChanged.
    /// </summary>
    public override string Version
    {
        get
        {
            if (string.IsNullOrWhiteSpace(base.Version)) base.Version = "1";
            return base.Version; 
        }
        set => base.Version = value;
    }

    /// <summary>
    /// Nullable because it has no handlers until someone subscribes, which is why each notifying
    /// setter uses ?.Invoke.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
