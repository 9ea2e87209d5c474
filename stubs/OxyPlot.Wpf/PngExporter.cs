// Stand-in for OxyPlot.Wpf.PngExporter and ExporterExtensions (OxyPlot.Wpf package, not served).
// A renderer is not rebuilt: the model is updated as the real exporter does, and the PNG has the
// given size and background only. System.Drawing, so that it runs under Mono without WPF.
using System.Drawing;
using System.IO;

namespace OxyPlot.Wpf
{
    public class PngExporter : IExporter
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public OxyColor Background { get; set; }

        public void Export(IPlotModel model, Stream stream)
        {
            model.Update(true);
            using (var bitmap = new Bitmap(Width, Height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.FromArgb(Background.A, Background.R, Background.G, Background.B));
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }

    public static class ExporterExtensions
    {
        public static void ExportToFile(this IExporter exporter, IPlotModel model, string path)
        {
            using (var stream = File.Create(path))
            {
                exporter.Export(model, stream);
            }
        }
    }
}
