// Stand-in for the maker's shared library: the configuration of a program's main window.
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using Core.Shared.Interfaces.Configuration;
using WindowState = Core.Shared.Interfaces.Windows.WindowState;

namespace Core.Shared.Presentation.Configuration
{
    public class UIConfigurationModel : ConfigurationModel
    {
        public UIModel UI { get; set; } = new UIModel();
    }

    public sealed class UIModel
    {
        public WindowState WindowState { get; set; } = WindowState.Normal;

        public bool TopMost { get; set; }

        /// <summary>
        /// When off, a second start while the program runs ends with a message.
        /// </summary>
        public bool AllowMultipleInstances { get; set; }

        /// <summary>
        /// The main window's last place and size; empty until it has been saved.
        /// </summary>
        [JsonConverter(typeof(RectJsonConverter))]
        public Rect Bounds { get; set; } = Rect.Empty;
    }

    /// <summary>
    /// A rectangle as "x,y,width,height", or "Empty".
    /// </summary>
    internal sealed class RectJsonConverter : JsonConverter<Rect>
    {
        public override Rect Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => Rect.Parse(reader.GetString());

        public override void Write(Utf8JsonWriter writer, Rect value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
    }
}
