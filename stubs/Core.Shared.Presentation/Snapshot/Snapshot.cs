// Stand-in for the maker's shared library: a picture of a UI element and its saving as an image file.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Core.Shared.Interfaces.Snapshot;

namespace Core.Shared.Presentation.Snapshot
{
    public sealed class SnapshotAreaProvider : ISnapshotAreaProvider
    {
        public FrameworkElement SnapshotElement { get; set; }

        public object GetSnapshotArea() => SnapshotElement;
    }

    /// <summary>
    /// Pictures a FrameworkElement at the screen's resolution as a frozen bitmap.
    /// </summary>
    public sealed class SnapshotCreatorFactory : ISnapshotCreatorFactory
    {
        public ISnapshotCreator CreateSnapshotCreator() => new Creator();

        private sealed class Creator : ISnapshotCreator
        {
            public object CreateSnapshot(object area)
            {
                var element = (FrameworkElement)area;
                var dpi = VisualTreeHelper.GetDpi(element);
                var size = new Size(element.ActualWidth, element.ActualHeight);
                // Drawn through a brush, so the element's own place in its parent does not shift the picture.
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                    context.DrawRectangle(new VisualBrush(element), null, new Rect(size));

                var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * dpi.DpiScaleX), (int)Math.Ceiling(size.Height * dpi.DpiScaleY),
                    dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                bitmap.Freeze();
                return bitmap;
            }
        }
    }

    public sealed class SnapshotSaverFactory : ISnapshotSaverFactory
    {
        public ISnapshotSaver CreateSnapshotSaver(SnapshotFileFormat fileFormat) => new Saver(fileFormat);

        private sealed class Saver : ISnapshotSaver
        {
            private readonly SnapshotFileFormat fileFormat;

            public Saver(SnapshotFileFormat fileFormat)
            {
                this.fileFormat = fileFormat;
            }

            public string Extension => fileFormat switch
            {
                SnapshotFileFormat.Jpeg => ".jpg",
                SnapshotFileFormat.Bmp => ".bmp",
                _ => ".png"
            };

            public void Save(object snapshot, string fileName)
            {
                BitmapEncoder encoder = fileFormat switch
                {
                    SnapshotFileFormat.Jpeg => new JpegBitmapEncoder(),
                    SnapshotFileFormat.Bmp => new BmpBitmapEncoder(),
                    _ => new PngBitmapEncoder()
                };
                encoder.Frames.Add(BitmapFrame.Create((BitmapSource)snapshot));
                using var stream = File.Create(fileName);
                encoder.Save(stream);
            }
        }
    }
}
