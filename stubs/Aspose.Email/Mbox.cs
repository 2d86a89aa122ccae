// Stand-in for Aspose.Email's mbox writer (a paid library that is not served here): appends
// messages as MIME in the mboxrd form.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Aspose.Email.Storage.Mbox
{
    public class MboxrdStorageWriter : IDisposable
    {
        private static readonly Regex FromLine = new Regex("^>*From ", RegexOptions.Multiline);

        private readonly StreamWriter writer;

        public MboxrdStorageWriter(string path, bool leaveOpen)
        {
            writer = new StreamWriter(File.Create(path));
            writer.NewLine = "\n";
        }

        // A "From " separator, then the message with every line that starts with ">*From "
        // quoted by one more '>'.
        public void WriteMessage(MailMessage message)
        {
            string sender = message.From != null && message.From.Address.Length > 0 ? message.From.Address : "MAILER-DAEMON";
            DateTime date = message.Date == DateTime.MinValue ? DateTime.Now : message.Date;
            writer.WriteLine("From " + sender + " " + date.ToUniversalTime().ToString("ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture));
            using (MemoryStream mime = new MemoryStream())
            {
                message.ToMime().WriteTo(mime);
                string text = new StreamReader(new MemoryStream(mime.ToArray())).ReadToEnd().Replace("\r\n", "\n");
                writer.WriteLine(FromLine.Replace(text, ">$0").TrimEnd('\n'));
            }
            writer.WriteLine();
            writer.Flush();
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
