/*
 * Holds a named color and its ColorType. The type and the color are fixed when the object is
 * built; only the name can be changed afterwards.
 */
using System.Windows.Media;

namespace Print.MutilColorPrint
{
    public class ColorInfo
    {
        public ColorInfo(string name, ColorType colorType, Color color)
        {
            Name = name;
            ColorType = colorType;
            ColorValue = color;
        }

        public ColorType ColorType { get; private set; }

        public Color ColorValue { get; private set; }

        public string Name { get; set; }
    }
}
