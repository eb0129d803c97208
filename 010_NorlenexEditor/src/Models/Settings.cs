using Avalonia;

namespace norlenex.Editor.Models
{
    public class Settings
    {
        public string Language { get; set; }

        /// <summary>
        /// Canonical theme code: Light | Dark
        /// </summary>
        public string Theme { get; set; }

        public bool ThemeGuided { get; set; }

        public string DefaultLabelDirectory { get; set; }

        public string PrinterSeries { get; set; }
        public string SelectedPrinter { get; set; }
        public string SelectedTubeMarkingPrinter { get; set; }
        public string SelectedTubeMarkingNetPrinter { get; set; }

        public string CommunicateMode { get; set; }

        /// <summary>
        /// Nullable, so an absent saved rectangle stays distinct from an empty Rect.
        /// </summary>
        public Rect? WindowRect { get; set; }
    }
}
