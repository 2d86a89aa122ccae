// Stand-in for Aspose.Email's MailPrinter (a paid library that is not served here): renders a
// message's HTML body into a PDF with iTextSharp's simple HTML parser.
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace Aspose.Email.Printing
{
    public enum MessageFormattingFlags
    {
        None
    }

    public enum PrintFormat
    {
        Pdf
    }

    public class MailPrinter
    {
        public MessageFormattingFlags FormattingFlags { get; set; }

        public void Print(MailMessage message, string path, PrintFormat format)
        {
            using (FileStream stream = File.Create(path))
            {
                Document document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                List<IElement> elements = HtmlWorker.ParseToList(new StringReader(message.HtmlText()), null);
                foreach (IElement element in elements)
                {
                    // A table that the HTML leaves open comes back unbuilt.
                    IncTable table = element as IncTable;
                    document.Add(table != null ? table.BuildTable() : element);
                }
                document.Close();
            }
        }
    }
}
