/*
 * Colours for multi-colour printing: ColorType names preset colours plus Custom, and ColorInfo
 * pairs a display name with a type and an Avalonia colour.
 */
using Avalonia.Media;

namespace norlenex.Print.MutilColorPrint
{
    public enum ColorType
    {
        Black,
        White,
        Red,
        Green,
        Blue,
        Yellow,
        Custom
    }
    public class ColorInfo
    {
        public ColorInfo(string name, ColorType colorType, Color color)
        {
            Name = name;
            ColorType = colorType;
            ColorValue = color;
        }
        /// <summary>
        /// The constructor fixes ColorType and ColorValue; only Name can change afterwards.
        /// </summary>
        public ColorType ColorType { get; private set; }
        public Color ColorValue { get; private set; }
        public string Name { get; set; }
    }
}
