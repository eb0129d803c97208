/*
 * A rectangle-based bracket with Normal corners; its radius is computed while Width and Height are
 * still 0, so it starts at 0.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Norlenex.Documents.Elements.Paths
{
    /// <summary>
    /// 括号形
    /// </summary>
    public class BracketsElement : RectangleElement
    {
        public BracketsElement()
        {
            CornerRadius = Math.Min(Width, Height) / 4;
            CornerType = CornerType.Normal;
        }
    }
}
