/*
 * Holds the string keys that commands store in Key; for example, AddElementCommand sets
 * AddElement. Each value equals its field name.
 */
namespace Norlenex.Document.Views.ViewModels.Commands
{
    public class DefaultCommandKeys
    {
         public static readonly string Select = "Select";
        public static readonly string AddElement = "AddElement";
        public static readonly string GetImageOutline = "GetImageOutline";
        public static readonly string Erase = "Erase";
        public static readonly string Pen = "Pen";
        public static readonly string FreePen = "FreePen";
        public static readonly string DrawLine = "DrawLine";
    }
}
