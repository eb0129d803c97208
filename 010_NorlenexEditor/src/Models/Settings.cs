using System;
using Avalonia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
        /// Nullable, so an absent saved rectangle stays distinct from an empty Rect. Rect's
        /// properties are read-only: it is read back from its saved X, Y, Width and Height.
        /// </summary>
        [JsonConverter(typeof(RectReader))]
        public Rect? WindowRect { get; set; }

        class RectReader : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(Rect?);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                var o = JObject.Load(reader);
                return new Rect((double)o["X"], (double)o["Y"], (double)o["Width"], (double)o["Height"]);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}
