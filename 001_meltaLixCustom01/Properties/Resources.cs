// Resources of the RF gateway tool. The button art is missing: QbuttonOn and QbuttonOff are blank
// placeholder bitmaps, each created once, so the form's comparison with QbuttonOn holds.
using System.Drawing;

namespace meltaLixCustom01.Properties
{
    internal static class Resources
    {
        internal static Bitmap QbuttonOn { get; } = new Bitmap(60, 24);
        internal static Bitmap QbuttonOff { get; } = new Bitmap(60, 24);
    }
}
