// Stand-in for the iTextSharp 5 types of namespace iTextSharp.text (iTextSharp 5 is not served):
// only the members TempManage calls, each handed on to iTextSharp.LGPLv2.Core, which does the work.
extern alias lgpl;
using System.IO;
using LT = lgpl::iTextSharp.text;

namespace iTextSharp.text
{
    public class Document
    {
        internal readonly LT.Document L = new LT.Document();

        /// <summary>The stream of the writer made for this document, closed with it as iTextSharp 5 does.</summary>
        internal Stream Output;

        public void Open() => L.Open();

        public bool NewPage() => L.NewPage();

        public void Close()
        {
            L.Close();
            Output?.Dispose();
        }
    }

    public class Rectangle
    {
        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Left = llx;
            Bottom = lly;
            Right = urx;
            Top = ury;
        }

        public float Left { get; }

        public float Bottom { get; }

        public float Right { get; }

        public float Top { get; }

        public float Width => Right - Left;

        public float Height => Top - Bottom;
    }

    public class BaseColor
    {
        // 5.x names the colour constants in capitals; the LGPL port spells them Black, Red, Blue.
        public static readonly BaseColor BLACK = new BaseColor(LT.BaseColor.Black);
        public static readonly BaseColor RED = new BaseColor(LT.BaseColor.Red);
        public static readonly BaseColor BLUE = new BaseColor(LT.BaseColor.Blue);

        internal readonly LT.BaseColor L;

        public BaseColor(int red, int green, int blue) : this(new LT.BaseColor(red, green, blue)) { }

        private BaseColor(LT.BaseColor color) => L = color;
    }

    public class Font
    {
        public const int NORMAL = LT.Font.NORMAL;

        internal readonly LT.Font L;

        public Font(pdf.BaseFont bf, float size, int style, BaseColor color) => L = new LT.Font(bf.L, size, style, color.L);
    }

    public class Paragraph
    {
        internal readonly LT.Paragraph L;

        public Paragraph(string str, Font font) => L = new LT.Paragraph(str, font.L);
    }

    public class Image
    {
        internal readonly LT.Image L;

        private Image(LT.Image image) => L = image;

        // Read here, so that a path with backslashes opens under Mono as File does.
        public static Image GetInstance(string filename) => new Image(LT.Image.GetInstance(File.ReadAllBytes(filename)));

        public void ScaleToFit(float fitWidth, float fitHeight) => L.ScaleToFit(fitWidth, fitHeight);

        public void SetAbsolutePosition(float absoluteX, float absoluteY) => L.SetAbsolutePosition(absoluteX, absoluteY);
    }
}
