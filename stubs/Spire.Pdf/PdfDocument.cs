// Stand-in for Spire.Pdf.PdfDocument (Spire.PDF is not served). Printing is a device and is not
// rebuilt: LoadFromFile reads the PDF, Print hands it to no printer.
using System;
using System.IO;
using System.Text;

namespace Spire.Pdf
{
    public class PdfDocument : IDisposable
    {
        private byte[] data;

        public void LoadFromFile(string filename)
        {
            byte[] bytes = File.ReadAllBytes(filename);
            if (bytes.Length < 5 || Encoding.ASCII.GetString(bytes, 0, 5) != "%PDF-")
                throw new InvalidDataException(filename + " is not a PDF file");
            data = bytes;
        }

        public void Print()
        {
            if (data == null)
                throw new InvalidOperationException("No document loaded");
        }

        public void Dispose()
        {
            data = null;
        }
    }
}
