// Stand-in for the maker's shared library: brushes from colour names.
using System.Windows.Media;

namespace Core.Shared.Presentation.Converters
{
    public static class ColorConverter
    {
        /// <summary>
        /// A frozen brush of a colour name ("Red") or code ("#FF0000").
        /// </summary>
        public static SolidColorBrush ToSolidColorBrush(string color)
        {
            var brush = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(color));
            brush.Freeze();
            return brush;
        }
    }
}
