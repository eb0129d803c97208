/*
 * Plain data holder for a guide line: a position and type, plus optionally a distance and two
 * bounding rectangles. The shorter constructors leave the rest at zero or default(Rect), which is
 * all zeros rather than Rect.Empty.
 */
using System;
using System.Windows;

namespace Norlenex.Documents.Views.Edit.Adorners
{
    public class GuideLineInfo
    {
        public GuideLineInfo()
        { }
        public GuideLineInfo(double position, GuideLineType type)
        {
            Position = position;
            Type = type;
        }
        public GuideLineInfo(double position, GuideLineType type, double distance, Rect startBounds, Rect endBounds)
        {
            Position = position;
            Type = type;
            Distance = distance;
            StartBounds = startBounds;
            EndBounds = endBounds;
        }
        public double Position { get; set; }
        public GuideLineType Type { get; set; }
        public double Distance { get; set; }
        public Rect StartBounds { get; set; }
        public Rect EndBounds { get; set; }
    }
}
