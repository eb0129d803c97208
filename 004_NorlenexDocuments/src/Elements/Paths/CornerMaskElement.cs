/*
 * A corner-mask rectangle with Normal corners; its radius is a quarter of the smaller side, which
 * gives 0 at construction because both sides start at 0.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 角蒙版
    /// </summary>
    public class CornerMaskElement :RectangleElement, IHasConerType
    {
        public CornerMaskElement()
        {
             CornerRadius = Math.Min(Width, Height) / 4;
             CornerType = CornerType.Normal;
        }
    }

}
