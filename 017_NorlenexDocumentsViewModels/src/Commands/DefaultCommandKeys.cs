/*
 * String keys that the command classes assign to CommandBase.Key; for example, SelectCommand uses
 * Select. Each value equals its field name.
 */
namespace Norlenex.Documents.ViewModels.Commands
{
    public class DefaultCommandKeys
    {     
        public DefaultCommandKeys()
        {
        }

        public static readonly string Select = "Select";
        public static readonly string AddElement = "AddElement";
        public static readonly string GetImageOutline = "GetImageOutline";
        public static readonly string Erase = "Erase";
        public static readonly string Pen = "Pen";
        public static readonly string FreePen = "FreePen";

        public static readonly string DrawLine = "DrawLine";
    }
}
