/*
 * Each test runs one output format through the window's convert button on the sample calendar and
 * then checks the result with an outside reader: a zip and MsgReader for PST, MsgReader for MSG,
 * MimeKit for EML, the raw text for mbox, the pdftotext and pdfdetach tools for PDF,
 * System.Drawing for TIFF and the leading bytes for DOC. The Convert helper writes team.ics into
 * the source folder, picks that folder and waits for the run to end. Driver.Sample holds two
 * calendar blocks, so every format that writes one file per item is expected to give two files,
 * team and team_2.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using MimeKit;
using MsgReader.Outlook;
using Xunit;

namespace QuadeRio.Tests
{
    /// <summary>
    /// One conversion a format, of the sample calendar picked in a folder.
    /// </summary>
    public class FormatTests
    {
        /// <summary>
        /// Returns the driver still open, so the caller owns it and must dispose it; disposing
        /// deletes Root and with it the output. Because the picked folder is Source, which is
        /// Root/Mail, every output path begins with "Mail/".
        /// </summary>
        private static Driver Convert(int format, bool professional = false)
        {
            Driver driver = new Driver(professional);
            driver.Write("team.ics", Driver.Sample);
            driver.Pick();
            driver.Convert(format);
            return driver;
        }

        [Fact]
        public void PstHoldsEachItemUnderItsFolder()
        {
            using (Driver driver = new Driver())
            {
                driver.Write("team.ics", Driver.Sample);
                driver.Write(Path.Combine("Work", "late.vcs"), Driver.Event("Late", "20260301T090000Z"));
                driver.Pick();
                // PST output goes to the single file named in txtSelectedFilePath, not to the
                // destination folder that Convert fills in.
                string pst = Path.Combine(driver.Root, "calendar.pst");
                driver.Get<System.Windows.Forms.TextBox>("txtSelectedFilePath").Text = pst;
                driver.Convert(0);

                using (ZipArchive archive = ZipFile.OpenRead(pst))
                {
                    // The two events of team.ics become items 1 and 2 under Mail/, and late.vcs in
                    // Work becomes item 1 under Mail/Work/. Folder entries end in '/', which is
                    // how the storage writes them out.
                    Assert.Equal(new[] { "Mail/", "Mail/1.msg", "Mail/2.msg", "Mail/Work/", "Mail/Work/1.msg" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray());
                    using (Stream entry = archive.GetEntry("Mail/Work/1.msg").Open())
                    using (MemoryStream copy = new MemoryStream())
                    {
                        entry.CopyTo(copy);
                        copy.Position = 0;
                        // The subject "Late" shows that the entry under Work really holds the
                        // event from late.vcs.
                        using (Storage.Message msg = new Storage.Message(copy))
                            Assert.Equal("Late", msg.Subject);
                    }
                }
            }

            // A run that fails (nothing was picked) still closes the storage it opened.
            using (Driver driver = new Driver())
            {
                // Pick is never called here, so the run fails. A zero-byte file would not open as
                // a zip, so an archive that opens with no entries shows that the storage was still
                // disposed and written out.
                string pst = Path.Combine(driver.Root, "failed.pst");
                driver.Get<System.Windows.Forms.TextBox>("txtSelectedFilePath").Text = pst;
                driver.Convert(0);
                using (ZipArchive archive = ZipFile.OpenRead(pst))
                    Assert.Empty(archive.Entries);
            }
        }

        [Fact]
        public void MsgIsAnAppointmentWithAttendeeAndAttachment()
        {
            using (Driver driver = Convert(1))
            {
                // The second item from the same source file gets the suffix _2, while the first
                // keeps the plain name.
                Assert.Equal(new[] { "Mail/team.msg", "Mail/team_2.msg" }, driver.Outputs());
                using (Storage.Message msg = new Storage.Message(Path.Combine(driver.Output, "Mail", "team.msg")))
                {
                    Assert.Equal("Team sync", msg.Subject);
                    // The start is compared through the local-time string, which is the same form
                    // SampleStart is built in.
                    Assert.Equal(Driver.SampleStart, msg.Appointment.Start.Value.LocalDateTime.ToString());
                    // Single also asserts that Bob is the only recipient; Alice appears only as
                    // organizer.
                    Assert.Equal("bob@example.com", msg.Recipients.Single().Email);
                    // This is the base64 ATTACH line of the sample; "SGVsbG8=" has to decode to
                    // "Hello".
                    Storage.Attachment attachment = (Storage.Attachment)msg.Attachments.Single();
                    Assert.Equal("notes.txt", attachment.FileName);
                    Assert.Equal("Hello", System.Text.Encoding.ASCII.GetString(attachment.Data));
                }
            }
        }

        /// <summary>
        /// Formats 2 and 3 write the same MIME message; only the extension differs.
        /// </summary>
        [Theory]
        [InlineData(2, ".eml")]
        [InlineData(3, ".eml.txt")]
        public void EmlCarriesTheCalendar(int format, string extension)
        {
            using (Driver driver = Convert(format))
            {
                Assert.Equal(new[] { "Mail/team" + extension, "Mail/team_2" + extension }, driver.Outputs());
                MimeMessage message = MimeMessage.Load(Path.Combine(driver.Output, "Mail", "team" + extension));
                Assert.Equal("Team sync", message.Subject);
                // Exactly one text/calendar part must be present. It keeps the raw iCalendar
                // lines, so the start is still in its UTC form.
                TextPart calendar = message.BodyParts.OfType<TextPart>().Single(p => p.ContentType.IsMimeType("text", "calendar"));
                Assert.Contains("DTSTART:20260105T100000Z", calendar.Text);
                Assert.Contains("mailto:bob@example.com", calendar.Text);
                Assert.Equal("notes.txt", message.Attachments.Single().ContentDisposition.FileName);
            }
        }

        /// <summary>
        /// Format 4 writes one mbox per folder, named after that folder, so both events end up in
        /// Mail.mbox.
        /// </summary>
        [Fact]
        public void MboxHoldsBothEventsWithFromLinesQuoted()
        {
            using (Driver driver = Convert(4))
            {
                Assert.Equal(new[] { "Mail/Mail.mbox" }, driver.Outputs());
                string mbox = File.ReadAllText(Path.Combine(driver.Output, "Mail", "Mail.mbox"));
                // One separator is written for each event. The description line "From the top" is
                // quoted as ">From", so it does not become a third match.
                Assert.Equal(2, Regex.Matches(mbox, "^From ", RegexOptions.Multiline).Count);
                Assert.Contains("\n>From the top", mbox);
                Assert.Contains("Subject: Holiday", mbox);
            }
        }

        /// <summary>
        /// Formats 5 to 10 are run with the professional edition switched on.
        /// </summary>
        [Theory]
        [InlineData(5, "Mail/team.html")]
        [InlineData(8, "Mail/team.mhtml")]
        public void HtmlShowsSubjectAndStart(int format, string first)
        {
            using (Driver driver = Convert(format, true))
            {
                // Outputs sorts ordinally, and '.' sorts before '_', so team.html or team.mhtml
                // comes ahead of team_2.
                Assert.Equal(first, driver.Outputs()[0]);
                string html = File.ReadAllText(Path.Combine(driver.Output, first));
                Assert.Contains("Team sync", html);
                Assert.Contains(Driver.SampleStart, html);
            }
        }

        [Fact]
        public void PdfEmbedsTheAttachment()
        {
            using (Driver driver = Convert(6, true))
            {
                Assert.Equal(new[] { "Mail/team.pdf", "Mail/team_2.pdf" }, driver.Outputs());
                string pdf = Path.Combine(driver.Output, "Mail", "team.pdf");
                // With "-" as its output, pdftotext prints the text to standard output, which
                // Driver.Run returns.
                string text = Driver.Run("pdftotext", "\"" + pdf + "\" -");
                Assert.Contains("Team sync", text);
                Assert.Contains(Driver.SampleStart, text);
                // pdfdetach -list names the files embedded in the PDF, so notes.txt must be
                // embedded and not only mentioned in the text.
                Assert.Contains("notes.txt", Driver.Run("pdfdetach", "-list \"" + pdf + "\""));
            }
        }

        [Fact]
        public void PdfKeepsAttachmentsInTheirFolder()
        {
            using (Driver driver = Convert(7, true))
            {
                // Format 7 saves the attachment as a file in AttachmentFiles next to the PDFs. The
                // ordinal sort puts "A" before "t".
                Assert.Equal(new[] { "Mail/AttachmentFiles/notes.txt", "Mail/team.pdf", "Mail/team_2.pdf" }, driver.Outputs());
                Assert.Equal("Hello", File.ReadAllText(Path.Combine(driver.Output, "Mail", "AttachmentFiles", "notes.txt")));
                Assert.Contains("Team sync", Driver.Run("pdftotext", "\"" + Path.Combine(driver.Output, "Mail", "team.pdf") + "\" -"));
            }
        }

        [Fact]
        public void TiffIsAnImage()
        {
            // Contains is used here, so other files may sit beside team.tif.
            using (Driver driver = Convert(9, true))
            {
                Assert.Contains("Mail/team.tif", driver.Outputs());
                using (Image image = Image.FromFile(Path.Combine(driver.Output, "Mail", "team.tif")))
                {
                    // The decoded format is compared by its GUID, so a file that only carries a
                    // .tif name does not pass.
                    Assert.Equal(ImageFormat.Tiff.Guid, image.RawFormat.Guid);
                    Assert.True(image.Width > 100 && image.Height > 100);
                }
            }
        }

        [Fact]
        public void DocIsAWordFileWithTheSubject()
        {
            using (Driver driver = Convert(10, true))
            {
                Assert.Contains("Mail/team.doc", driver.Outputs());
                byte[] doc = File.ReadAllBytes(Path.Combine(driver.Output, "Mail", "team.doc"));
                // D0 CF 11 E0 is the start of the OLE compound file signature that Word 97
                // documents use.
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, doc.Take(4).ToArray());
                // Code page 1252 maps each byte to one character, so the subject is found wherever
                // it is stored as single-byte text.
                Assert.Contains("Team sync", System.Text.Encoding.GetEncoding(1252).GetString(doc));
            }
        }
    }
}
