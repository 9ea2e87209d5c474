// Stand-in for the iTextSharp 5 types of namespace iTextSharp.text.pdf (iTextSharp 5 is not served):
// only the members TempManage calls, each handed on to iTextSharp.LGPLv2.Core, which does the work.
// Bridged here: PdfCopy.AddDocument, AcroFields.GetFieldPositions as 5.x FieldPosition objects,
// ColumnText.SetSimpleColumn(Rectangle).
extern alias lgpl;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using LP = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal readonly LP.PdfReader L;

        public PdfReader(byte[] pdfIn) => L = new LP.PdfReader(pdfIn);

        public PdfReader(string filename) => L = new LP.PdfReader(File.ReadAllBytes(filename));
    }

    public class PdfCopy
    {
        private readonly LP.PdfCopy L;

        public PdfCopy(Document document, Stream os)
        {
            L = new LP.PdfCopy(document.L, os);
            document.Output = os;
        }

        /// <summary>Appends every page of the reader, in order.</summary>
        public void AddDocument(PdfReader reader)
        {
            for (int i = 1; i <= reader.L.NumberOfPages; i++)
                L.AddPage(L.GetImportedPage(reader.L, i));
        }
    }

    public class PdfStamper
    {
        private readonly LP.PdfStamper L;
        private AcroFields acroFields;

        public PdfStamper(PdfReader reader, Stream os) => L = new LP.PdfStamper(reader.L, os);

        public AcroFields AcroFields => acroFields ?? (acroFields = new AcroFields(L.AcroFields));

        public bool FormFlattening
        {
            set => L.FormFlattening = value;
        }

        public PdfContentByte GetOverContent(int pageNum) => new PdfContentByte(L.GetOverContent(pageNum));

        public void Close() => L.Close();
    }

    public class AcroFields
    {
        private readonly LP.AcroFields L;

        internal AcroFields(LP.AcroFields fields) => L = fields;

        public void AddSubstitutionFont(BaseFont font) => L.AddSubstitutionFont(font.L);

        public bool SetField(string name, string value) => L.SetField(name, value);

        /// <summary>One entry per widget of the field; null when there is no such field.</summary>
        public IList<FieldPosition> GetFieldPositions(string name)
        {
            // The LGPL port gives five numbers per widget: page, llx, lly, urx, ury.
            float[] f = L.GetFieldPositions(name);
            if (f == null)
                return null;
            var positions = new List<FieldPosition>();
            for (int i = 0; i + 4 < f.Length; i += 5)
                positions.Add(new FieldPosition { page = (int)f[i], position = new Rectangle(f[i + 1], f[i + 2], f[i + 3], f[i + 4]) });
            return positions;
        }

        public class FieldPosition
        {
            public int page;
            public Rectangle position;
        }
    }

    public class BaseFont
    {
        public const string IDENTITY_H = LP.BaseFont.IDENTITY_H;
        public const bool NOT_EMBEDDED = LP.BaseFont.NOT_EMBEDDED;

        internal readonly LP.BaseFont L;

        private BaseFont(LP.BaseFont font) => L = font;

        public static BaseFont CreateFont(string name, string encoding, bool embedded)
            => new BaseFont(LP.BaseFont.CreateFont(name, encoding, embedded));
    }

    public class PdfContentByte
    {
        internal readonly LP.PdfContentByte L;

        internal PdfContentByte(LP.PdfContentByte canvas) => L = canvas;

        public void AddImage(Image image) => L.AddImage(image.L);
    }

    public class PdfPTable
    {
        private readonly LP.PdfPTable L;

        public PdfPTable(int numColumns) => L = new LP.PdfPTable(numColumns);

        public bool LockedWidth { get => L.LockedWidth; set => L.LockedWidth = value; }

        public bool KeepTogether { get => L.KeepTogether; set => L.KeepTogether = value; }

        public bool SplitLate { get => L.SplitLate; set => L.SplitLate = value; }

        public bool SplitRows { get => L.SplitRows; set => L.SplitRows = value; }

        public void SetTotalWidth(float[] columnWidth) => L.SetTotalWidth(columnWidth);

        public void AddCell(PdfPCell cell) => L.AddCell(cell.L);

        public float WriteSelectedRows(int rowStart, int rowEnd, float xPos, float yPos, PdfContentByte canvas)
            => L.WriteSelectedRows(rowStart, rowEnd, xPos, yPos, canvas.L);
    }

    public class PdfPCell
    {
        public const int ALIGN_LEFT = lgpl::iTextSharp.text.Element.ALIGN_LEFT;
        public const int ALIGN_CENTER = lgpl::iTextSharp.text.Element.ALIGN_CENTER;

        internal readonly LP.PdfPCell L;

        public PdfPCell(Paragraph phrase) => L = new LP.PdfPCell(phrase.L);

        public float BorderWidth { get => L.BorderWidth; set => L.BorderWidth = value; }

        public int VerticalAlignment { get => L.VerticalAlignment; set => L.VerticalAlignment = value; }

        public int HorizontalAlignment { get => L.HorizontalAlignment; set => L.HorizontalAlignment = value; }

        public void SetLeading(float fixedLeading, float multipliedLeading) => L.SetLeading(fixedLeading, multipliedLeading);
    }

    public class ColumnText
    {
        private readonly LP.ColumnText L;

        public ColumnText(PdfContentByte canvas) => L = new LP.ColumnText(canvas.L);

        public void SetSimpleColumn(Rectangle rect) => L.SetSimpleColumn(rect.Left, rect.Bottom, rect.Right, rect.Top);

        public void AddElement(Paragraph element) => L.AddElement(element.L);

        public int Go() => L.Go();
    }
}
