// Stand-in for SautinSoft.UseOffice (not served here), which drives an installed office suite:
// this one converts HTML to Word 97 with LibreOffice's soffice, and to TIFF through
// wkhtmltoimage and System.Drawing.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SautinSoft
{
    public class UseOffice
    {
        public enum eDirection
        {
            DOC,
            TIF
        }

        // Kept as given; no key is checked.
        public string Serial { get; set; }

        // 0 when soffice is on the machine, 4 when it is not.
        public int InitWord()
        {
            foreach (string folder in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
            {
                if (folder.Length > 0 && File.Exists(Path.Combine(folder, "soffice")))
                    return 0;
            }
            return 4;
        }

        public void CloseWord()
        {
        }

        // 0 when the file was written. The paths may come with '\' separators, which the
        // outside tools do not take.
        public int ConvertFile(string sourceFile, string destFile, eDirection direction)
        {
            string source = sourceFile.Replace('\\', '/');
            string dest = destFile.Replace('\\', '/');
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(temp);
            try
            {
                if (direction == eDirection.DOC)
                {
                    Run("soffice", "--headless --infilter=\"HTML (StarWriter)\" --convert-to \"doc:MS Word 97\" --outdir \"" + temp + "\" \"" + source + "\"");
                    string doc = Path.Combine(temp, Path.GetFileNameWithoutExtension(source) + ".doc");
                    if (!File.Exists(doc))
                        return 1;
                    File.Copy(doc, dest, true);
                }
                else
                {
                    string png = Path.Combine(temp, "page.png");
                    Run("wkhtmltoimage", "--format png \"" + source + "\" \"" + png + "\"");
                    if (!File.Exists(png))
                        return 1;
                    using (Image image = Image.FromFile(png))
                        image.Save(dest, ImageFormat.Tiff);
                }
                return 0;
            }
            finally
            {
                Directory.Delete(temp, true);
            }
        }

        private static void Run(string tool, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(tool, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
    }
}
