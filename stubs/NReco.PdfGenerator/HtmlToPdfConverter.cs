// Stand-in for NReco.PdfGenerator (not served here), which wraps the wkhtmltopdf tool: this one
// runs the wkhtmltopdf that Debian serves.
using System;
using System.Diagnostics;
using System.IO;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        // The paths may come with '\' separators, which the outside tool does not take.
        public void GeneratePdfFromFile(string htmlFilePath, string coverHtml, string outputPdfFilePath)
        {
            string arguments = string.Empty;
            string coverPath = null;
            if (!string.IsNullOrEmpty(coverHtml))
            {
                coverPath = Path.GetTempFileName() + ".html";
                File.WriteAllText(coverPath, coverHtml);
                arguments = "cover \"" + coverPath + "\" ";
            }
            string output = outputPdfFilePath.Replace('\\', '/');
            arguments += "\"" + htmlFilePath.Replace('\\', '/') + "\" \"" + output + "\"";
            ProcessStartInfo start = new ProcessStartInfo("wkhtmltopdf", arguments);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (coverPath != null)
                    File.Delete(coverPath);
                if (process.ExitCode != 0 || !File.Exists(output))
                    throw new InvalidOperationException("wkhtmltopdf failed: " + errors);
            }
        }
    }
}
