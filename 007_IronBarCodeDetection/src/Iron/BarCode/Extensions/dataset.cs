/*
 * Annotation ties a class id and label to a box colour and label kind, defaulting to yellow and
 * Generic; Prediction pairs an annotation with a score and a box.
 */
using IronSoftware.DetectionScorer;
using SixLabors.ImageSharp;

namespace Iron.BarCode.Extensions;

internal record Annotation(int classId, string label,
    Color boxColor, DetectionLabelKind kind)
{
    public Annotation(int classId, string label)
        : this(classId, label, Color.Yellow, DetectionLabelKind.Generic)
    {
    }

    public Annotation(int classId, string label, Color boxColor)
        : this(classId, label, boxColor, DetectionLabelKind.Generic)
    {
    }
}

internal record Prediction(Annotation label, float score, RectangleF box);
