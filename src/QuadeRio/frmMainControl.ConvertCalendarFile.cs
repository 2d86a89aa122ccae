/*
 * Splits a text file of calendar data into separate BEGIN:VCALENDAR…END:VCALENDAR blocks, turns
 * each into a MAPI calendar item, and writes it out in the format chosen by iSavingType. Each
 * block is first scanned for <ical> sections. Each section is wrapped as its own small calendar; a
 * block with no sections is loaded whole instead. A converted item is saved as a scratch MSG and
 * loaded back as a MailMessage, which feeds the MSG, EML, MBOX, MHTML, HTML, PDF, TIF and DOC
 * outputs, while type 0 adds the MAPI item straight to a folder. The form field iProcessedCount
 * numbers output files, drives ShowProgress and, in demo mode, ends the run at five; mboxWriter,
 * officeConverter and iSaveOption are further form state read along the way.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using Aspose.Email.Printing;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using iTextSharp.text.pdf;
using NReco.PdfGenerator;
using static SautinSoft.UseOffice;

namespace QuadeRio
{
    public partial class frmMainControl : Form
    {
        /// <summary>
        /// Converts every calendar found in the file at strTreePath. iSavingType selects the
        /// output: 0 adds to folderInfo_Write; 1 writes MSG; 2 writes EML; 3 writes MHTML or HTML,
        /// depending on iSaveOption; 4 appends to an MBOX inside folderPath; 5 writes PDF with
        /// attachments embedded; 6 writes PDF through MailPrinter; 7 writes TIF; 8 writes DOC. For
        /// the file-based types, folderPath is the output folder. For a block loaded whole, num is
        /// overwritten with the counter value before it is first read.
        /// </summary>
        public void ConvertCalendarFile(
            int num,
            int iSavingType,
            FolderInfo folderInfo_Write,
            string folderPath,
            string strTreePath,
            string strCurrentFolder)
        {
            // Scratch folder under the system temp path. Path.GetTempPath already ends with a
            // separator, so plain concatenation gives …\HTML_Temp. The per-section .vcs files and
            // the reused temp.msg are written here.
            string text = Path.GetTempPath();
            text += "HTML_Temp";
            // This try is separate from the conversion that follows. Any failure to clear or
            // create the scratch folder, such as a file still held open, is swallowed, and the run
            // goes ahead with whatever folder state is left.
            try
            {
                // The goal is an empty folder. An existing one is deleted recursively and then
                // recreated, so files left behind by an earlier call cannot sit beside the new
                // numbered .vcs files.
                if (!Directory.Exists(text))
                {
                    Directory.CreateDirectory(text);
                }
                else
                {
                    Directory.Delete(text, true);
                    Directory.CreateDirectory(text);
                }
            }
            catch
            {
            }

            // The outer try covers only the MBOX writer setup. Errors there reach the last catch
            // in the method. Errors from the block loop are caught by the inner try's handler
            // instead.
            try
            {
                // Counts <ical> sections across the whole tree file for this call. It is never
                // reset between blocks, so scratch names stay unique: the first section overall is
                // 1.vcs, the second 2.vcs, and so on, whichever block each one came from.
                int eventCount = 0;
                // MBOX output uses a single writer for the whole run. That writer is opened here,
                // before any block is read, and every item of type 4 then goes through mboxWriter.
                if (iSavingType == 4)
                {
                    string mboxName = string.Empty;
                    // The MBOX file is named after the last folder in folderPath. For example,
                    // D:\Out\Work becomes D:\Out\Work\Work.mbox. If folderPath has no backslash,
                    // the name part stays empty and the file is named just .mbox.
                    int slashIndex = folderPath.LastIndexOf('\\');
                    if (slashIndex != -1)
                        mboxName = folderPath.Substring(slashIndex + 1);
                    string path = folderPath + "\\" + mboxName + ".mbox";
                    // A new writer is made only when the MBOX file does not exist yet. If it does
                    // exist, whatever writer mboxWriter already holds is kept, and later messages
                    // go through it.
                    if (!File.Exists(path))
                    {
                        // A writer left over from an earlier call is disposed and cleared first.
                        // This releases its file before the field is pointed at the new one.
                        if (mboxWriter != null)
                        {
                            mboxWriter.Dispose();
                            mboxWriter = null;
                        }
                        mboxWriter = new MboxrdStorageWriter(path, false);
                    }
                }
                // This inner try covers the whole block loop. Any exception that is not caught
                // deeper in the loop, such as a failed load of a whole block, ends the run at this
                // try's catch.
                try
                {
                    // The tree file is read in full and decoded as UTF-8. treeText is then cut
                    // down as blocks are consumed, so every search can start at index 0.
                    byte[] treeBytes = File.ReadAllBytes(strTreePath);
                    string treeText = Encoding.UTF8.GetString(treeBytes);
                    bool flag = true;
                    // Each pass handles the first BEGIN:VCALENDAR block still in treeText. The
                    // loop stops when no BEGIN marker is left, when a BEGIN marker has no END
                    // after it, or when the demo limit has been reached.
                    while (flag)
                    {
                        // The search always starts from 0 because everything before the current
                        // position has already been cut off the front of treeText.
                        int itemStart = treeText.IndexOf("BEGIN:VCALENDAR", 0);
                        if (itemStart == -1)
                        {
                            flag = false;
                            break;
                        }
                        // The END search starts at the BEGIN position. An END:VCALENDAR that
                        // appears earlier in the text therefore cannot pair with this block.
                        int itemEnd = treeText.IndexOf("END:VCALENDAR", itemStart);
                        // && binds tighter than ||, so the test reads: no END marker, or (demo
                        // mode and at least five items done). iProcessedCount is a form field, so
                        // items counted in earlier calls also count toward the five.
                        if (itemEnd == -1 || blDemo && iProcessedCount >= 5)
                        {
                            flag = false;
                            break;
                        }
                        // The length adds the 13 characters of END:VCALENDAR, so the block keeps
                        // its closing marker. Example: BEGIN at 10 and END at 200 give
                        // Substring(10, 203), which covers indices 10 through 212.
                        string item = treeText.Substring(itemStart, itemEnd + "END:VCALENDAR".Length - itemStart);
                        // Text up to the END marker's start is removed, leaving END:VCALENDAR at
                        // the front. That text does not match BEGIN:VCALENDAR, so the next pass
                        // finds the following block.
                        treeText = treeText.Remove(0, itemEnd);
                        // Every block is written to this same fixed file in the temp folder,
                        // replacing the previous one. The file is read back below for the section
                        // scan, and it is the file Appointment.Load uses when the block is
                        // converted whole.
                        string itemPath = Path.GetTempPath() + "\\" + ".vcs";
                        if (File.Exists(itemPath))
                            File.Delete(itemPath);
                        // The block is written as UTF-8 bytes, the same encoding used to read it.
                        // The file therefore holds exactly the text that was cut out.
                        File.WriteAllBytes(itemPath, Encoding.UTF8.GetBytes(item));
                        // Declared per block. It stays null when conversion fails, and the null
                        // checks further down use that to skip the item.
                        MapiCalendar calendarMapi = null;
                        // Writing the file can fail without an exception being swallowed
                        // elsewhere, so this existence check guards all per-block work. A block
                        // whose file is missing is passed over quietly.
                        if (File.Exists(itemPath))
                        {
                            // Counts <ical> sections in this block alone. A value of zero after
                            // the section loop sends the block down the whole-block path further
                            // down.
                            int itemEventCount = 0;
                            bool flag2 = true;
                            try
                            {
                                // The block is reread from disk rather than taken from the string
                                // in memory. Its text is then trimmed section by section, just as
                                // treeText is trimmed block by block.
                                byte[] itemBytes = File.ReadAllBytes(itemPath);
                                string itemText = Encoding.UTF8.GetString(itemBytes);
                                // Each pass turns one <ical> section into an appointment. The loop
                                // ends when no opening tag is left, when an opening tag has no
                                // closing tag, or when the demo limit breaks out of it.
                                while (flag2)
                                {
                                    int eventStart = itemText.IndexOf("<ical>", 0);
                                    if (eventStart == -1)
                                    {
                                        flag2 = false;
                                        break;
                                    }
                                    // The closing tag is searched from the opening tag's position,
                                    // so each section is paired with the first </ical> that
                                    // follows it.
                                    int eventEnd = itemText.IndexOf("</ical>", eventStart);
                                    if (eventEnd == -1)
                                    {
                                        flag2 = false;
                                        break;
                                    }
                                    // The section runs from the opening <ical> tag up to, but not
                                    // including, </ical>. So the opening tag is part of eventText
                                    // and the closing tag is not.
                                    string eventText = itemText.Substring(eventStart, eventEnd - eventStart);
                                    // Text up to the closing tag is removed, leaving </ical> at
                                    // the front. The search for <ical> cannot match there because
                                    // of the slash, so the next pass moves on to the next section.
                                    itemText = itemText.Remove(0, eventEnd);
                                    // Both counters go up before conversion is tried. A section
                                    // that later fails still counts as found, still uses up a
                                    // scratch file number, and keeps this block off the
                                    // whole-block path.
                                    ++eventCount;
                                    ++itemEventCount;
                                    // Scratch file for this section, named by the call-wide count;
                                    // for example, the third section overall is HTML_Temp\3.vcs.
                                    // Any stale file with that name is removed first.
                                    string eventPath = text + "\\" + eventCount.ToString() + ".vcs";
                                    if (File.Exists(eventPath))
                                        File.Delete(eventPath);
                                    // The section is wrapped in a minimal calendar, joined with
                                    // newlines: BEGIN, then PRODID, then VERSION:2.0, then the
                                    // section text, then END. This gives Appointment.Load a
                                    // complete calendar document to parse.
                                    string calendarText = "BEGIN:VCALENDAR";
                                    calendarText += "\n";
                                    calendarText += "PRODID:-//Aspose Pty Ltd//Aspose.Email for .NET 7.5.0.0//EN";
                                    calendarText += "\n";
                                    calendarText += "VERSION:2.0";
                                    calendarText += "\n";
                                    calendarText += eventText;
                                    calendarText += "\n";
                                    calendarText += "END:VCALENDAR";
                                    File.WriteAllBytes(eventPath, Encoding.UTF8.GetBytes(calendarText));
                                    // Load is not inside a local try. If it throws, control jumps
                                    // to the catch after the section loop, and the rest of this
                                    // block's sections are not processed.
                                    Appointment vcalendar = Appointment.Load(eventPath);
                                    MailMessage oMessage = new MailMessage();
                                    // Conversion chain: the appointment becomes a meeting-request
                                    // view on an empty MailMessage, that message becomes a Unicode
                                    // MapiMessage, and its item form is cast to MapiCalendar. A
                                    // failure anywhere in the chain, including a cast to the wrong
                                    // item type, leaves calendarMapi null.
                                    try
                                    {
                                        oMessage.AddAlternateView(vcalendar.RequestApointment());
                                        MapiMessage requestMessage = MapiMessage.FromMailMessage(oMessage, MapiConversionOptions.UnicodeFormat);
                                        calendarMapi = (MapiCalendar)requestMessage.ToMapiMessageItem();
                                    }
                                    catch
                                    {
                                        calendarMapi = null;
                                    }
                                    // Attendees from the loaded appointment are copied onto the
                                    // MAPI item as To recipients, with no response requested.
                                    // Errors in this step are swallowed, so an item can still be
                                    // written without an attendee list.
                                    try
                                    {
                                        if (vcalendar != null && vcalendar.Attendees != null && vcalendar.Attendees.Count > 0)
                                        {
                                            MapiRecipientCollection recipients = new MapiRecipientCollection();
                                            for (int index = 0; index < vcalendar.Attendees.Count; ++index)
                                            {
                                                // The name and the address both come from the
                                                // attendee's ToString. Each recipient therefore
                                                // carries the same text in both fields.
                                                string name = vcalendar.Attendees[index].ToString();
                                                string email = vcalendar.Attendees[index].ToString();
                                                recipients.Add(name, email, MapiRecipientType.MAPI_TO);
                                            }
                                            MapiCalendarAttendees calendarAttendees = new MapiCalendarAttendees();
                                            calendarAttendees.AppointmentRecipients = recipients;
                                            calendarAttendees.ResponseRequested = false;
                                            // If calendarMapi is null at this point, the
                                            // assignment throws and the empty catch drops the
                                            // attendee list. The null check further down then
                                            // skips the item.
                                            calendarMapi.Attendees = calendarAttendees;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // Demo limit inside the section loop. The break leaves only
                                    // this inner loop; the check at the top of the block loop then
                                    // ends the run on its next pass.
                                    if (blDemo && iProcessedCount >= 5)
                                        break;
                                    // Progress is shown with the number this item is about to
                                    // take, and then the shared counter goes up. The new value is
                                    // the number used in this item's file names and suffixes.
                                    // Sections that fail conversion also move the counter.
                                    ShowProgress(iProcessedCount + 1);
                                    ++iProcessedCount;
                                    // An event that could not be made a calendar item is skipped.
                                    if (calendarMapi == null)
                                        continue;
                                    // Scratch MSG inside the same HTML_Temp folder, reused for
                                    // every item. It is deleted first so that Save starts with no
                                    // file at that path.
                                    string tempMsgPath = Path.GetTempPath() + "\\HTML_Temp\\temp.msg";
                                    if (File.Exists(tempMsgPath))
                                        File.Delete(tempMsgPath);
                                    // Saving as MSG and loading it back gives a MailMessage form
                                    // of the calendar item. Every output type except 0 works from
                                    // message; type 0 uses calendarMapi directly.
                                    calendarMapi.Save(tempMsgPath, AppointmentSaveFormat.Msg);
                                    MailMessage message = MailMessage.Load(tempMsgPath);
                                    // Type 0 adds the MAPI item straight to the target folder. No
                                    // file is written in folderPath.
                                    if (iSavingType == 0)
                                    {
                                        folderInfo_Write.AddMapiMessageItem(calendarMapi);
                                    }
                                    else if (iSavingType == 1)
                                    {
                                        // The file name stem comes from the message, the counter
                                        // and the tree path. The same call is made for every
                                        // file-based output.
                                        string fileName = GetFileNameFromMessage(message, iProcessedCount, strTreePath);
                                        string outputPath = folderPath + "\\" + fileName + ".msg";
                                        // Naming rule shared by every file output below. Try
                                        // stem.msg; if it is taken, use stem_N.msg, where N is the
                                        // counter. Example: stem Review, N 7, with Review.msg
                                        // already present, gives Review_7.msg.
                                        if (File.Exists(outputPath))
                                        {
                                            outputPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".msg";
                                        }
                                        try
                                        {
                                            // Probe: an empty file is created and closed to test
                                            // that the chosen name can be written. Any failure is
                                            // swallowed and shows up in the next check as the file
                                            // not existing.
                                            File.Create(outputPath).Close();
                                        }
                                        catch
                                        {
                                        }
                                        // If the probe file exists, the name works; it is deleted
                                        // so the real Save creates it fresh. Otherwise, for
                                        // example when the stem holds characters a path cannot
                                        // take, the name falls back to the bare counter, as in
                                        // 7.msg.
                                        if (File.Exists(outputPath))
                                            File.Delete(outputPath);
                                        else
                                            outputPath = folderPath + "\\" + iProcessedCount.ToString() + ".msg";
                                        // Type 1 saves the MAPI calendar item itself, not the
                                        // reloaded MailMessage.
                                        calendarMapi.Save(outputPath, AppointmentSaveFormat.Msg);
                                    }
                                    else if (iSavingType == 3)
                                    {
                                        // Type 3 writes MHTML when iSaveOption is 8. Any other
                                        // option writes HTML with a header table added on top.
                                        if (iSaveOption == 8)
                                        {
                                            string fileName = GetFileNameFromMessage(message, iProcessedCount, strTreePath);
                                            // Same naming and probe rule as the MSG output, with
                                            // the .mhtml extension.
                                            string outputPath = folderPath + "\\" + fileName + ".mhtml";
                                            if (File.Exists(outputPath))
                                            {
                                                outputPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".mhtml";
                                            }
                                            try
                                            {
                                                File.Create(outputPath).Close();
                                            }
                                            catch
                                            {
                                            }
                                            if (File.Exists(outputPath))
                                                File.Delete(outputPath);
                                            else
                                                outputPath = folderPath + "\\" + iProcessedCount.ToString() + ".mhtml";
                                            // The MHTML is saved from the MailMessage loaded from
                                            // the scratch MSG, using the library's default MHTML
                                            // options.
                                            message.Save(outputPath, SaveOptions.DefaultMhtml);
                                        }
                                        else
                                        {
                                            // The message is saved again as a Unicode MSG,
                                            // mail_N.msg, in the output folder, and then reloaded.
                                            // That intermediate file is deleted once the HTML has
                                            // been written.
                                            string msgPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".msg";
                                            message.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                            try
                                            {
                                                MailMessage htmlMessage = MailMessage.Load(msgPath);
                                                string fileName = GetFileNameFromMessage(message, iProcessedCount, strTreePath);
                                                // The HTML file takes the chosen stem name and goes
                                                // through the same probe and counter fallback as the
                                                // other outputs. In this type it is the final
                                                // output, not a temporary file.
                                                string htmlPath = folderPath + "\\" + fileName + ".html";
                                                if (File.Exists(htmlPath))
                                                {
                                                    htmlPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".html";
                                                }
                                                try
                                                {
                                                    File.Create(htmlPath).Close();
                                                }
                                                catch
                                                {
                                                }
                                                if (File.Exists(htmlPath))
                                                    File.Delete(htmlPath);
                                                else
                                                    htmlPath = folderPath + "\\" + iProcessedCount.ToString() + ".html";
                                                // The library writes the reloaded message as HTML.
                                                // That file is then read back and overwritten with
                                                // the fuller page built below.
                                                htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                                if (File.Exists(msgPath))
                                                    File.Delete(msgPath);
                                                // The saved HTML bytes become the body part of the
                                                // page assembled below.
                                                byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                                // Attachment names come from a MapiMessage view of
                                                // the reloaded message. Each uses the first non-null
                                                // of LongFileName, DisplayName and FileName.
                                                MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                                string attachmentNames = string.Empty;
                                                foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                                {
                                                    string attachmentName = string.Empty;
                                                    if (attachment.LongFileName != null)
                                                        attachmentName = attachment.LongFileName;
                                                    else if (attachment.DisplayName != null)
                                                        attachmentName = attachment.DisplayName;
                                                    else if (attachment.FileName != null)
                                                        attachmentName = attachment.FileName;
                                                    // Empty names are skipped. Names that are kept each
                                                    // get a trailing semicolon, for example
                                                    // a.pdf;b.png;.
                                                    if (attachmentName.Length > 0)
                                                    {
                                                        attachmentNames += attachmentName;
                                                        attachmentNames += ";";
                                                    }
                                                }
                                                // Start of the header table of message and calendar
                                                // fields. Each row is added in its own try, so a
                                                // field whose access throws, such as a null From or
                                                // a null Recurrence, only drops that row.
                                                string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                                try
                                                {
                                                    // Date, From and To are tested through their
                                                    // ToString length. CC and Bcc are tested by count,
                                                    // so empty lists add no row.
                                                    if (htmlMessage.Date.ToString().Length > 0)
                                                        header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (htmlMessage.From.ToString().Length > 0)
                                                        header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (htmlMessage.To.ToString().Length > 0)
                                                        header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (htmlMessage.CC.Count > 0)
                                                        header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (htmlMessage.Bcc.Count > 0)
                                                        header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // The test reads htmlMessage.Subject, but the row
                                                    // shows calendarMapi.Subject. A null message subject
                                                    // throws, and the catch then drops the row.
                                                    if (htmlMessage.Subject.ToString().Length > 0)
                                                        header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // Start and end dates are taken from the MAPI
                                                    // calendar item, not from the reloaded message.
                                                    if (calendarMapi.StartDate.ToString().Length > 0)
                                                        header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    if (calendarMapi.EndDate.ToString().Length > 0)
                                                        header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // Only marks that a recurrence pattern exists; the
                                                    // pattern itself is not written out. If Recurrence
                                                    // is null, the property access throws and the row is
                                                    // left out.
                                                    if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                        header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                                }
                                                catch
                                                {
                                                }
                                                // The attachments row uses the semicolon list
                                                // gathered above, and only when at least one name
                                                // was found.
                                                if (attachmentNames.Length > 0)
                                                    header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                                // The final page is the header table, a newline, the
                                                // saved HTML body, and then thirteen <hr> rules. It
                                                // is written as UTF-8 over the file that Save
                                                // produced.
                                                header += "\n";
                                                header += Encoding.UTF8.GetString(bodyBytes);
                                                header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                                File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else if (iSavingType == 2)
                                    {
                                        string fileName = GetFileNameFromMessage(message, iProcessedCount, strTreePath);
                                        // For EML output, the name is treated as taken if either
                                        // stem.eml or stem.eml.txt exists, because iSaveOption 3
                                        // saves to the .txt form.
                                        string outputPath = folderPath + "\\" + fileName + ".eml";
                                        if (File.Exists(outputPath) || File.Exists(outputPath + ".txt"))
                                        {
                                            outputPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".eml";
                                        }
                                        try
                                        {
                                            File.Create(outputPath).Close();
                                        }
                                        catch
                                        {
                                        }
                                        // The probe runs on the .eml name. The .txt suffix is
                                        // added only after the name has been settled.
                                        if (File.Exists(outputPath))
                                            File.Delete(outputPath);
                                        else
                                            outputPath = folderPath + "\\" + iProcessedCount.ToString() + ".eml";
                                        // With iSaveOption 3 the content is still saved as EML,
                                        // under a name ending in .eml.txt, for example 7.eml.txt.
                                        if (iSaveOption == 3)
                                            outputPath += ".txt";
                                        message.Save(outputPath, SaveOptions.DefaultEml);
                                    }
                                    else if (iSavingType == 4)
                                        mboxWriter.WriteMessage(message);
                                    else if (iSavingType == 5)
                                    {
                                        // Type 5 writes a PDF with the message's attachments
                                        // embedded. The body encoding is first set to UTF-8; a
                                        // failure there is ignored and the save goes ahead.
                                        string msgPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".msg";
                                        try
                                        {
                                            message.BodyEncoding = Encoding.UTF8;
                                        }
                                        catch
                                        {
                                        }
                                        // Unicode MSG intermediate in the output folder, reloaded
                                        // below and deleted once the HTML exists.
                                        message.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                        try
                                        {
                                            MailMessage htmlMessage = MailMessage.Load(msgPath);
                                            // The HTML here keeps the fixed name mail_N.html
                                            // because it is only a step toward the PDF. It is
                                            // deleted at the end of this branch.
                                            string htmlPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".html";
                                            htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                            if (File.Exists(msgPath))
                                                File.Delete(msgPath);
                                            // The saved HTML is read back to become the body of
                                            // the page that is rebuilt below.
                                            byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                            MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                            string attachmentNames = string.Empty;
                                            // Attachment names for the header row, using the first
                                            // non-null of LongFileName, DisplayName and FileName.
                                            // Empty names are left out.
                                            foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                            {
                                                string attachmentName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                    attachmentName = attachment.LongFileName;
                                                else if (attachment.DisplayName != null)
                                                    attachmentName = attachment.DisplayName;
                                                else if (attachment.FileName != null)
                                                    attachmentName = attachment.FileName;
                                                if (attachmentName.Length > 0)
                                                {
                                                    attachmentNames += attachmentName;
                                                    attachmentNames += ";";
                                                }
                                            }
                                            // Header table with the same rows and the same per-row
                                            // error handling as the HTML output. Here the subject
                                            // test reads calendarMapi.Subject.
                                            string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                            try
                                            {
                                                if (htmlMessage.Date.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.From.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.To.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.CC.Count > 0)
                                                    header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.Bcc.Count > 0)
                                                    header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Subject.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.StartDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.EndDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                    header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                            }
                                            catch
                                            {
                                            }
                                            if (attachmentNames.Length > 0)
                                                header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                            header += "\n";
                                            header += Encoding.UTF8.GetString(bodyBytes);
                                            header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                            // The page is written to disk before conversion,
                                            // because the converter reads the HTML file, not the
                                            // message object.
                                            File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                            // Only the PDF gets the chosen stem name, checked with
                                            // the same probe and counter fallback as the other
                                            // outputs.
                                            string fileName = GetFileNameFromMessage(htmlMessage, iProcessedCount, strTreePath);
                                            string pdfPath = folderPath + "\\" + fileName + ".pdf";
                                            if (File.Exists(pdfPath))
                                            {
                                                pdfPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".pdf";
                                            }
                                            try
                                            {
                                                File.Create(pdfPath).Close();
                                            }
                                            catch
                                            {
                                            }
                                            if (File.Exists(pdfPath))
                                                File.Delete(pdfPath);
                                            else
                                                pdfPath = folderPath + "\\" + iProcessedCount.ToString() + ".pdf";
                                            // Without attachments, the converter writes straight
                                            // to the final path. With attachments, it writes
                                            // temp.pdf in the output folder, and the stamping step
                                            // below turns that into the final file.
                                            string sourcePdfPath = pdfPath;
                                            if (mapiMessage.Attachments.Count > 0)
                                                sourcePdfPath = folderPath + "\\" + "temp" + ".pdf";
                                            HtmlToPdfConverter pdfConverter = new HtmlToPdfConverter();
                                            try
                                            {
                                                // Conversion errors are swallowed here. Success is
                                                // judged only by whether the target file exists
                                                // afterwards.
                                                pdfConverter.GeneratePdfFromFile(htmlPath, null, sourcePdfPath);
                                            }
                                            catch
                                            {
                                            }
                                            // Retry: the HTML is copied into the system temp
                                            // folder as temp.html and converted there to temp.pdf,
                                            // which is copied back on success. This second attempt
                                            // has no local catch, so a failure ends this item at
                                            // the branch's catch.
                                            if (!File.Exists(sourcePdfPath))
                                            {
                                                string tempHtmlPath = Path.GetTempPath() + "temp" + ".html";
                                                string tempPdfPath = Path.GetTempPath() + "temp" + ".pdf";
                                                if (File.Exists(htmlPath))
                                                    File.Copy(htmlPath, tempHtmlPath, true);
                                                pdfConverter.GeneratePdfFromFile(tempHtmlPath, null, tempPdfPath);
                                                if (File.Exists(tempPdfPath))
                                                    File.Copy(tempPdfPath, sourcePdfPath, true);
                                                File.Delete(tempHtmlPath);
                                                File.Delete(tempPdfPath);
                                            }
                                            // The stamper reads the source PDF and writes a copy
                                            // to temp3.pdf in the output folder. Attachments are
                                            // embedded through that copy's writer.
                                            string stampedPdfPath = folderPath + "\\" + "temp3" + ".pdf";
                                            PdfReader pdfReader = new PdfReader(sourcePdfPath);
                                            FileStream fileStream = new FileStream(stampedPdfPath, FileMode.Create);
                                            PdfStamper pdfStamper = new PdfStamper(pdfReader, fileStream);
                                            PdfWriter writer = pdfStamper.Writer;
                                            // Each attachment is saved beside the output, embedded
                                            // as a PDF file attachment described by its full path,
                                            // and then its saved copy is deleted.
                                            foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                            {
                                                string attachmentName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                    attachmentName = attachment.LongFileName;
                                                else if (attachment.DisplayName != null)
                                                    attachmentName = attachment.DisplayName;
                                                else if (attachment.FileName != null)
                                                    attachmentName = attachment.FileName;
                                                // The name is reduced to its last path segment
                                                // before it is used as a file name in folderPath.
                                                attachmentName = GetAttachmentFileName(attachmentName);
                                                try
                                                {
                                                    // Empty names pass this null test. Any failure
                                                    // saving or embedding one attachment is caught, and
                                                    // only that attachment is left out of the PDF.
                                                    if (attachmentName != null)
                                                    {
                                                        attachment.Save(folderPath + "\\" + attachmentName);
                                                        string attachmentPath = folderPath + "\\" + attachmentName;
                                                        PdfFileSpecification fileSpecification = PdfFileSpecification.FileEmbedded(writer, attachmentPath, attachmentPath, null);
                                                        writer.AddFileAttachment(attachmentPath, fileSpecification);
                                                        if (File.Exists(attachmentPath))
                                                            File.Delete(attachmentPath);
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // Closing the stamper completes temp3.pdf. Until then
                                            // the copy with embedded files is not ready to use.
                                            pdfStamper.Close();
                                            // With attachments, temp3.pdf becomes the final file:
                                            // temp.pdf is deleted and temp3 is copied to pdfPath.
                                            // The probe left pdfPath absent, so Copy without
                                            // overwrite succeeds. Without attachments, pdfPath
                                            // already holds the converter's output and temp3 is
                                            // discarded.
                                            if (File.Exists(stampedPdfPath) && mapiMessage.Attachments.Count > 0)
                                            {
                                                if (File.Exists(sourcePdfPath))
                                                    File.Delete(sourcePdfPath);
                                                File.Copy(stampedPdfPath, pdfPath);
                                                File.Delete(stampedPdfPath);
                                            }
                                            else if (File.Exists(stampedPdfPath))
                                                File.Delete(stampedPdfPath);
                                            // The intermediate HTML is removed last, after both
                                            // the conversion and the retry have had the chance to
                                            // read it.
                                            if (File.Exists(htmlPath))
                                                File.Delete(htmlPath);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 6)
                                    {
                                        // Type 6 round-trips through EML instead of MSG. The
                                        // message is saved as mail_N.eml, reloaded, and rendered
                                        // to mail_N.html, and then the EML is deleted.
                                        string emlPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".eml";
                                        message.Save(emlPath, SaveOptions.DefaultEml);
                                        try
                                        {
                                            MailMessage htmlMessage = MailMessage.Load(emlPath);
                                            string htmlPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".html";
                                            htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                            if (File.Exists(emlPath))
                                                File.Delete(emlPath);
                                            byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                            MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                            string attachmentNames = string.Empty;
                                            foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                            {
                                                string attachmentName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                    attachmentName = attachment.LongFileName;
                                                else if (attachment.DisplayName != null)
                                                    attachmentName = attachment.DisplayName;
                                                else if (attachment.FileName != null)
                                                    attachmentName = attachment.FileName;
                                                // Attachments are written as real files to an
                                                // AttachmentFiles subfolder of the output folder,
                                                // which is created when first needed.
                                                attachmentName = GetAttachmentFileName(attachmentName);
                                                string attachmentFolder = folderPath + "\\AttachmentFiles";
                                                if (!Directory.Exists(attachmentFolder))
                                                    Directory.CreateDirectory(attachmentFolder);
                                                string attachmentPath = attachmentFolder + "\\" + attachmentName;
                                                // A name already present in AttachmentFiles gets the
                                                // counter as a prefix; for example, report.pdf
                                                // becomes 7_report.pdf. The header lists the name
                                                // that was actually used.
                                                if (File.Exists(attachmentPath))
                                                {
                                                    attachmentName = iProcessedCount.ToString() + "_" + attachmentName;
                                                    attachmentPath = attachmentFolder + "\\" + attachmentName;
                                                }
                                                // This save has no try of its own. If one attachment
                                                // fails to save, the branch's catch ends this item's
                                                // output.
                                                attachment.Save(attachmentPath);
                                                if (attachmentName.Length > 0)
                                                {
                                                    attachmentNames += attachmentName;
                                                    attachmentNames += ";";
                                                }
                                            }
                                            // Header table built the same way as in the other
                                            // HTML-based outputs. Here, unlike type 5, the
                                            // attachment row is also wrapped in a try.
                                            string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                            try
                                            {
                                                if (htmlMessage.Date.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.From.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.To.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.CC.Count > 0)
                                                    header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.Bcc.Count > 0)
                                                    header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Subject.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.StartDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.EndDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                    header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (attachmentNames.Length > 0)
                                                    header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            header += "\n";
                                            header += Encoding.UTF8.GetString(bodyBytes);
                                            header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                            // The built page replaces the message's HTML body, so
                                            // MailPrinter renders the header and the body
                                            // together. The same page is also written to the HTML
                                            // file, which is deleted after printing.
                                            htmlMessage.HtmlBody = header;
                                            File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                            // The PDF name follows the usual stem, counter-suffix
                                            // and probe rule.
                                            string fileName = GetFileNameFromMessage(htmlMessage, iProcessedCount, strTreePath);
                                            string pdfPath = folderPath + "\\" + fileName + ".pdf";
                                            if (File.Exists(pdfPath))
                                            {
                                                pdfPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".pdf";
                                            }
                                            try
                                            {
                                                File.Create(pdfPath).Close();
                                            }
                                            catch
                                            {
                                            }
                                            if (File.Exists(pdfPath))
                                                File.Delete(pdfPath);
                                            else
                                                pdfPath = folderPath + "\\" + iProcessedCount.ToString() + ".pdf";
                                            // The PDF comes from MailPrinter printing htmlMessage
                                            // with no extra formatting flags. It is not converted
                                            // from the HTML file.
                                            MailPrinter printer = new MailPrinter();
                                            printer.FormattingFlags = MessageFormattingFlags.None;
                                            printer.Print(htmlMessage, pdfPath, PrintFormat.Pdf);
                                            if (File.Exists(htmlPath))
                                                File.Delete(htmlPath);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 7)
                                    {
                                        // Type 7 follows the same EML round trip, attachment
                                        // folder and header page as type 6, and ends with a TIF.
                                        string emlPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".eml";
                                        message.Save(emlPath, SaveOptions.DefaultEml);
                                        try
                                        {
                                            MailMessage htmlMessage = MailMessage.Load(emlPath);
                                            string htmlPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".html";
                                            htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                            if (File.Exists(emlPath))
                                                File.Delete(emlPath);
                                            byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                            MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                            string attachmentNames = string.Empty;
                                            foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                            {
                                                string attachmentName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                    attachmentName = attachment.LongFileName;
                                                else if (attachment.DisplayName != null)
                                                    attachmentName = attachment.DisplayName;
                                                else if (attachment.FileName != null)
                                                    attachmentName = attachment.FileName;
                                                // Same AttachmentFiles handling as type 6, with the
                                                // counter prefix on a name collision.
                                                attachmentName = GetAttachmentFileName(attachmentName);
                                                string attachmentFolder = folderPath + "\\AttachmentFiles";
                                                if (!Directory.Exists(attachmentFolder))
                                                    Directory.CreateDirectory(attachmentFolder);
                                                string attachmentPath = attachmentFolder + "\\" + attachmentName;
                                                if (File.Exists(attachmentPath))
                                                {
                                                    attachmentName = iProcessedCount.ToString() + "_" + attachmentName;
                                                    attachmentPath = attachmentFolder + "\\" + attachmentName;
                                                }
                                                attachment.Save(attachmentPath);
                                                if (attachmentName.Length > 0)
                                                {
                                                    attachmentNames += attachmentName;
                                                    attachmentNames += ";";
                                                }
                                            }
                                            // Header rows as in type 6; any row whose field throws
                                            // is left out.
                                            string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                            try
                                            {
                                                if (htmlMessage.Date.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.From.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.To.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.CC.Count > 0)
                                                    header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.Bcc.Count > 0)
                                                    header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Subject.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.StartDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.EndDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                    header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (attachmentNames.Length > 0)
                                                    header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            header += "\n";
                                            header += Encoding.UTF8.GetString(bodyBytes);
                                            header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                            htmlMessage.HtmlBody = header;
                                            // The page on disk is what officeConverter reads, so
                                            // it must be written before the conversion call.
                                            File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                            string fileName = GetFileNameFromMessage(htmlMessage, iProcessedCount, strTreePath);
                                            // The TIF name follows the usual stem, counter-suffix
                                            // and probe rule.
                                            string tifPath = folderPath + "\\" + fileName + ".tif";
                                            if (File.Exists(tifPath))
                                            {
                                                tifPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".tif";
                                            }
                                            try
                                            {
                                                File.Create(tifPath).Close();
                                            }
                                            catch
                                            {
                                            }
                                            if (File.Exists(tifPath))
                                                File.Delete(tifPath);
                                            else
                                                tifPath = folderPath + "\\" + iProcessedCount.ToString() + ".tif";
                                            // officeConverter is a form field. It converts the
                                            // HTML file to TIF, and the HTML is then deleted.
                                            officeConverter.ConvertFile(htmlPath, tifPath, eDirection.TIF);
                                            if (File.Exists(htmlPath))
                                                File.Delete(htmlPath);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (iSavingType == 8)
                                    {
                                        // Type 8 matches type 7 step for step, except that the
                                        // last conversion produces DOC.
                                        string emlPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".eml";
                                        message.Save(emlPath, SaveOptions.DefaultEml);
                                        try
                                        {
                                            MailMessage htmlMessage = MailMessage.Load(emlPath);
                                            string htmlPath = folderPath + "\\mail_" + iProcessedCount.ToString() + ".html";
                                            htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                            if (File.Exists(emlPath))
                                                File.Delete(emlPath);
                                            byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                            MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                            string attachmentNames = string.Empty;
                                            foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                            {
                                                string attachmentName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                    attachmentName = attachment.LongFileName;
                                                else if (attachment.DisplayName != null)
                                                    attachmentName = attachment.DisplayName;
                                                else if (attachment.FileName != null)
                                                    attachmentName = attachment.FileName;
                                                // Attachments again go to AttachmentFiles, with the
                                                // counter prefix when a file with the same name
                                                // already exists there.
                                                attachmentName = GetAttachmentFileName(attachmentName);
                                                string attachmentFolder = folderPath + "\\AttachmentFiles";
                                                if (!Directory.Exists(attachmentFolder))
                                                    Directory.CreateDirectory(attachmentFolder);
                                                string attachmentPath = attachmentFolder + "\\" + attachmentName;
                                                if (File.Exists(attachmentPath))
                                                {
                                                    attachmentName = iProcessedCount.ToString() + "_" + attachmentName;
                                                    attachmentPath = attachmentFolder + "\\" + attachmentName;
                                                }
                                                attachment.Save(attachmentPath);
                                                if (attachmentName.Length > 0)
                                                {
                                                    attachmentNames += attachmentName;
                                                    attachmentNames += ";";
                                                }
                                            }
                                            // Same header table as in types 6 and 7.
                                            string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                            try
                                            {
                                                if (htmlMessage.Date.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.From.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.To.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.CC.Count > 0)
                                                    header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.Bcc.Count > 0)
                                                    header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Subject.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.StartDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.EndDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                    header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (attachmentNames.Length > 0)
                                                    header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            header += "\n";
                                            header += Encoding.UTF8.GetString(bodyBytes);
                                            header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                            htmlMessage.HtmlBody = header;
                                            // The finished page on disk is the input to the DOC
                                            // conversion below.
                                            File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                            string fileName = GetFileNameFromMessage(htmlMessage, iProcessedCount, strTreePath);
                                            // The DOC name follows the usual stem, counter-suffix
                                            // and probe rule.
                                            string docPath = folderPath + "\\" + fileName + ".doc";
                                            if (File.Exists(docPath))
                                            {
                                                docPath = folderPath + "\\" + fileName + "_" + iProcessedCount.ToString() + ".doc";
                                            }
                                            try
                                            {
                                                File.Create(docPath).Close();
                                            }
                                            catch
                                            {
                                            }
                                            if (File.Exists(docPath))
                                                File.Delete(docPath);
                                            else
                                                docPath = folderPath + "\\" + iProcessedCount.ToString() + ".doc";
                                            // officeConverter writes the DOC from the HTML file,
                                            // and the intermediate HTML is then removed.
                                            officeConverter.ConvertFile(htmlPath, docPath, eDirection.DOC);
                                            if (File.Exists(htmlPath))
                                                File.Delete(htmlPath);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure after the window was closed is the run stopping.
                                if (!blCancelProcess)
                                    TopMostMessageBox.Show(ex.Message, strMessageBoxCaption);
                            }
                            // No <ical> section was counted in this block, either because there
                            // was none or because reading the block failed before the first one.
                            // The whole block file is then loaded as one appointment and sent
                            // through the same conversion and outputs.
                            if (itemEventCount == 0)
                            {
                                // The counter goes up before conversion. num takes the new value,
                                // and this path uses num for its file names and suffixes.
                                ShowProgress(iProcessedCount + 1);
                                ++iProcessedCount;
                                num = iProcessedCount;
                                // Load is not inside a local try. A failure goes to the catch
                                // after the block loop, which ends the whole run, not just this
                                // block.
                                Appointment vcalendar = Appointment.Load(itemPath);
                                MailMessage oMessage = new MailMessage();
                                // Same conversion chain as for sections: request view, Unicode
                                // MapiMessage, then a cast to MapiCalendar. Any failure leaves the
                                // item null so it is skipped.
                                try
                                {
                                    oMessage.AddAlternateView(vcalendar.RequestApointment());
                                    MapiMessage requestMessage = MapiMessage.FromMailMessage(oMessage, MapiConversionOptions.UnicodeFormat);
                                    calendarMapi = (MapiCalendar)requestMessage.ToMapiMessageItem();
                                }
                                catch
                                {
                                    calendarMapi = null;
                                }
                                try
                                {
                                    // Attendees are copied onto the item as To recipients, with
                                    // the same ToString text for name and address. If the item is
                                    // null, the assignment throws and the catch swallows it.
                                    if (vcalendar != null && vcalendar.Attendees != null && vcalendar.Attendees.Count > 0)
                                    {
                                        MapiRecipientCollection recipients = new MapiRecipientCollection();
                                        for (int index = 0; index < vcalendar.Attendees.Count; ++index)
                                        {
                                            string name = vcalendar.Attendees[index].ToString();
                                            string email = vcalendar.Attendees[index].ToString();
                                            recipients.Add(name, email, MapiRecipientType.MAPI_TO);
                                        }
                                        MapiCalendarAttendees calendarAttendees = new MapiCalendarAttendees();
                                        calendarAttendees.AppointmentRecipients = recipients;
                                        calendarAttendees.ResponseRequested = false;
                                        calendarMapi.Attendees = calendarAttendees;
                                    }
                                }
                                catch
                                {
                                }
                                // An item that could not be made a calendar item is skipped.
                                if (calendarMapi == null)
                                    continue;
                                // Scratch MSG shared with the section path. It is deleted,
                                // rewritten from the calendar item, and loaded back as the
                                // MailMessage used by every file output.
                                string tempMsgPath = Path.GetTempPath() + "\\HTML_Temp\\temp.msg";
                                if (File.Exists(tempMsgPath))
                                    File.Delete(tempMsgPath);
                                calendarMapi.Save(tempMsgPath, AppointmentSaveFormat.Msg);
                                MailMessage message = MailMessage.Load(tempMsgPath);
                                // From here on, the outputs repeat the section path branch for
                                // branch, numbered with num instead of reading the counter
                                // directly.
                                if (iSavingType == 0)
                                {
                                    folderInfo_Write.AddMapiMessageItem(calendarMapi);
                                }
                                else if (iSavingType == 1)
                                {
                                    // Stem.msg, then stem_num.msg if taken, then the probe; if the
                                    // probe file never appears, the name falls back to num.msg.
                                    string fileName = GetFileNameFromMessage(message, num, strTreePath);
                                    string outputPath = folderPath + "\\" + fileName + ".msg";
                                    if (File.Exists(outputPath))
                                    {
                                        outputPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".msg";
                                    }
                                    try
                                    {
                                        File.Create(outputPath).Close();
                                    }
                                    catch
                                    {
                                    }
                                    if (File.Exists(outputPath))
                                        File.Delete(outputPath);
                                    else
                                        outputPath = folderPath + "\\" + num.ToString() + ".msg";
                                    calendarMapi.Save(outputPath, AppointmentSaveFormat.Msg);
                                }
                                else if (iSavingType == 3)
                                {
                                    // MHTML when iSaveOption is 8; otherwise HTML with a header
                                    // table.
                                    if (iSaveOption == 8)
                                    {
                                        string fileName = GetFileNameFromMessage(message, num, strTreePath);
                                        string outputPath = folderPath + "\\" + fileName + ".mhtml";
                                        if (File.Exists(outputPath))
                                        {
                                            outputPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".mhtml";
                                        }
                                        try
                                        {
                                            File.Create(outputPath).Close();
                                        }
                                        catch
                                        {
                                        }
                                        if (File.Exists(outputPath))
                                            File.Delete(outputPath);
                                        else
                                            outputPath = folderPath + "\\" + num.ToString() + ".mhtml";
                                        message.Save(outputPath, SaveOptions.DefaultMhtml);
                                    }
                                    else
                                    {
                                        // Unicode MSG intermediate named mail_num.msg, reloaded
                                        // and then deleted after the HTML is written under the
                                        // chosen name.
                                        string msgPath = folderPath + "\\mail_" + num.ToString() + ".msg";
                                        message.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                        try
                                        {
                                            MailMessage htmlMessage = MailMessage.Load(msgPath);
                                            string fileName = GetFileNameFromMessage(message, num, strTreePath);
                                            string htmlPath = folderPath + "\\" + fileName + ".html";
                                            if (File.Exists(htmlPath))
                                            {
                                                htmlPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".html";
                                            }
                                            try
                                            {
                                                File.Create(htmlPath).Close();
                                            }
                                            catch
                                            {
                                            }
                                            if (File.Exists(htmlPath))
                                                File.Delete(htmlPath);
                                            else
                                                htmlPath = folderPath + "\\" + num.ToString() + ".html";
                                            htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                            if (File.Exists(msgPath))
                                                File.Delete(msgPath);
                                            // The saved HTML is read back and used as the body
                                            // under the header table.
                                            byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                            MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                            string attachmentNames = string.Empty;
                                            foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                            {
                                                string attachmentName = string.Empty;
                                                if (attachment.LongFileName != null)
                                                    attachmentName = attachment.LongFileName;
                                                else if (attachment.DisplayName != null)
                                                    attachmentName = attachment.DisplayName;
                                                else if (attachment.FileName != null)
                                                    attachmentName = attachment.FileName;
                                                if (attachmentName.Length > 0)
                                                {
                                                    attachmentNames += attachmentName;
                                                    attachmentNames += ";";
                                                }
                                            }
                                            // Header rows are each guarded separately, so a field
                                            // that throws on access only drops its own row.
                                            string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                            try
                                            {
                                                if (htmlMessage.Date.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.From.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.To.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.CC.Count > 0)
                                                    header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (htmlMessage.Bcc.Count > 0)
                                                    header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                // The test reads the reloaded message's subject, but
                                                // the row shows the calendar item's subject.
                                                if (htmlMessage.Subject.ToString().Length > 0)
                                                    header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.StartDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.EndDate.ToString().Length > 0)
                                                    header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                    header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                            }
                                            catch
                                            {
                                            }
                                            if (attachmentNames.Length > 0)
                                                header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                            // Header, newline, saved body, then thirteen <hr>
                                            // rules, written as UTF-8 over the saved HTML.
                                            header += "\n";
                                            header += Encoding.UTF8.GetString(bodyBytes);
                                            header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                            File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                else if (iSavingType == 2)
                                {
                                    string fileName = GetFileNameFromMessage(message, num, strTreePath);
                                    string outputPath = folderPath + "\\" + fileName + ".eml";
                                    // Either stem.eml or stem.eml.txt counts as taken. The .txt
                                    // suffix is added only after the probe, when iSaveOption is 3.
                                    if (File.Exists(outputPath) || File.Exists(outputPath + ".txt"))
                                    {
                                        outputPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".eml";
                                    }
                                    try
                                    {
                                        File.Create(outputPath).Close();
                                    }
                                    catch
                                    {
                                    }
                                    if (File.Exists(outputPath))
                                        File.Delete(outputPath);
                                    else
                                        outputPath = folderPath + "\\" + num.ToString() + ".eml";
                                    if (iSaveOption == 3)
                                        outputPath += ".txt";
                                    message.Save(outputPath, SaveOptions.DefaultEml);
                                }
                                else if (iSavingType == 4)
                                    mboxWriter.WriteMessage(message);
                                else if (iSavingType == 5)
                                {
                                    // Type 5 for a whole block. Unlike the section path, the body
                                    // encoding is left as it is before the MSG save.
                                    string msgPath = folderPath + "\\mail_" + num.ToString() + ".msg";
                                    message.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                    try
                                    {
                                        MailMessage htmlMessage = MailMessage.Load(msgPath);
                                        string htmlPath = folderPath + "\\mail_" + num.ToString() + ".html";
                                        htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                        if (File.Exists(msgPath))
                                            File.Delete(msgPath);
                                        // The saved HTML is read back and becomes the body of the
                                        // rebuilt page.
                                        byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                        MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                        string attachmentNames = string.Empty;
                                        foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            if (attachment.LongFileName != null)
                                                attachmentName = attachment.LongFileName;
                                            else if (attachment.DisplayName != null)
                                                attachmentName = attachment.DisplayName;
                                            else if (attachment.FileName != null)
                                                attachmentName = attachment.FileName;
                                            if (attachmentName.Length > 0)
                                            {
                                                attachmentNames += attachmentName;
                                                attachmentNames += ";";
                                            }
                                        }
                                        string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                        try
                                        {
                                            if (htmlMessage.Date.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.From.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.To.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.CC.Count > 0)
                                                header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.Bcc.Count > 0)
                                                header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Subject.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.StartDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.EndDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                        }
                                        catch
                                        {
                                        }
                                        if (attachmentNames.Length > 0)
                                            header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                        header += "\n";
                                        header += Encoding.UTF8.GetString(bodyBytes);
                                        header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                        // The page is written to disk because the PDF converter
                                        // reads the file.
                                        File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                        string fileName = GetFileNameFromMessage(htmlMessage, num, strTreePath);
                                        string pdfPath = folderPath + "\\" + fileName + ".pdf";
                                        if (File.Exists(pdfPath))
                                        {
                                            pdfPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".pdf";
                                        }
                                        try
                                        {
                                            File.Create(pdfPath).Close();
                                        }
                                        catch
                                        {
                                        }
                                        if (File.Exists(pdfPath))
                                            File.Delete(pdfPath);
                                        else
                                            pdfPath = folderPath + "\\" + num.ToString() + ".pdf";
                                        // temp.pdf is the converter's target only when there are
                                        // attachments to embed; otherwise the converter writes to
                                        // pdfPath directly.
                                        string sourcePdfPath = pdfPath;
                                        if (mapiMessage.Attachments.Count > 0)
                                            sourcePdfPath = folderPath + "\\" + "temp" + ".pdf";
                                        HtmlToPdfConverter pdfConverter = new HtmlToPdfConverter();
                                        try
                                        {
                                            pdfConverter.GeneratePdfFromFile(htmlPath, null, sourcePdfPath);
                                        }
                                        catch
                                        {
                                        }
                                        // Retry through the system temp folder when the first
                                        // conversion left no file. A failure in this retry ends
                                        // the item at the branch's catch.
                                        if (!File.Exists(sourcePdfPath))
                                        {
                                            string tempHtmlPath = Path.GetTempPath() + "temp" + ".html";
                                            string tempPdfPath = Path.GetTempPath() + "temp" + ".pdf";
                                            if (File.Exists(htmlPath))
                                                File.Copy(htmlPath, tempHtmlPath, true);
                                            pdfConverter.GeneratePdfFromFile(tempHtmlPath, null, tempPdfPath);
                                            if (File.Exists(tempPdfPath))
                                                File.Copy(tempPdfPath, sourcePdfPath, true);
                                            File.Delete(tempHtmlPath);
                                            File.Delete(tempPdfPath);
                                        }
                                        // The stamped copy goes to temp3.pdf in the output folder.
                                        // Each attachment is saved, embedded and deleted in turn.
                                        string stampedPdfPath = folderPath + "\\" + "temp3" + ".pdf";
                                        PdfReader pdfReader = new PdfReader(sourcePdfPath);
                                        FileStream fileStream = new FileStream(stampedPdfPath, FileMode.Create);
                                        PdfStamper pdfStamper = new PdfStamper(pdfReader, fileStream);
                                        PdfWriter writer = pdfStamper.Writer;
                                        foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            if (attachment.LongFileName != null)
                                                attachmentName = attachment.LongFileName;
                                            else if (attachment.DisplayName != null)
                                                attachmentName = attachment.DisplayName;
                                            else if (attachment.FileName != null)
                                                attachmentName = attachment.FileName;
                                            attachmentName = GetAttachmentFileName(attachmentName);
                                            try
                                            {
                                                if (attachmentName != null)
                                                {
                                                    attachment.Save(folderPath + "\\" + attachmentName);
                                                    string attachmentPath = folderPath + "\\" + attachmentName;
                                                    PdfFileSpecification fileSpecification = PdfFileSpecification.FileEmbedded(writer, attachmentPath, attachmentPath, null);
                                                    writer.AddFileAttachment(attachmentPath, fileSpecification);
                                                    if (File.Exists(attachmentPath))
                                                        File.Delete(attachmentPath);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        pdfStamper.Close();
                                        // With attachments, temp3.pdf replaces temp.pdf as the
                                        // final file at pdfPath. Without attachments, it is simply
                                        // deleted.
                                        if (File.Exists(stampedPdfPath) && mapiMessage.Attachments.Count > 0)
                                        {
                                            if (File.Exists(sourcePdfPath))
                                                File.Delete(sourcePdfPath);
                                            File.Copy(stampedPdfPath, pdfPath);
                                            File.Delete(stampedPdfPath);
                                        }
                                        else if (File.Exists(stampedPdfPath))
                                            File.Delete(stampedPdfPath);
                                        if (File.Exists(htmlPath))
                                            File.Delete(htmlPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (iSavingType == 6)
                                {
                                    // Type 6 for a whole block: an EML round trip, attachments
                                    // saved to AttachmentFiles, and a header page printed to PDF
                                    // by MailPrinter.
                                    string emlPath = folderPath + "\\mail_" + num.ToString() + ".eml";
                                    message.Save(emlPath, SaveOptions.DefaultEml);
                                    try
                                    {
                                        MailMessage htmlMessage = MailMessage.Load(emlPath);
                                        string htmlPath = folderPath + "\\mail_" + num.ToString() + ".html";
                                        htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                        if (File.Exists(emlPath))
                                            File.Delete(emlPath);
                                        byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                        MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                        string attachmentNames = string.Empty;
                                        foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            if (attachment.LongFileName != null)
                                                attachmentName = attachment.LongFileName;
                                            else if (attachment.DisplayName != null)
                                                attachmentName = attachment.DisplayName;
                                            else if (attachment.FileName != null)
                                                attachmentName = attachment.FileName;
                                            attachmentName = GetAttachmentFileName(attachmentName);
                                            string attachmentFolder = folderPath + "\\AttachmentFiles";
                                            if (!Directory.Exists(attachmentFolder))
                                                Directory.CreateDirectory(attachmentFolder);
                                            string attachmentPath = attachmentFolder + "\\" + attachmentName;
                                            // On a name collision in AttachmentFiles, the prefix
                                            // is num, for example 7_report.pdf.
                                            if (File.Exists(attachmentPath))
                                            {
                                                attachmentName = num.ToString() + "_" + attachmentName;
                                                attachmentPath = attachmentFolder + "\\" + attachmentName;
                                            }
                                            attachment.Save(attachmentPath);
                                            if (attachmentName.Length > 0)
                                            {
                                                attachmentNames += attachmentName;
                                                attachmentNames += ";";
                                            }
                                        }
                                        string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                        try
                                        {
                                            if (htmlMessage.Date.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.From.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.To.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.CC.Count > 0)
                                                header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.Bcc.Count > 0)
                                                header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Subject.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.StartDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.EndDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (attachmentNames.Length > 0)
                                                header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        header += "\n";
                                        header += Encoding.UTF8.GetString(bodyBytes);
                                        header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                        // The page becomes the HTML body that MailPrinter renders.
                                        // The file copy on disk is deleted after printing.
                                        htmlMessage.HtmlBody = header;
                                        File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                        string fileName = GetFileNameFromMessage(htmlMessage, num, strTreePath);
                                        string pdfPath = folderPath + "\\" + fileName + ".pdf";
                                        if (File.Exists(pdfPath))
                                        {
                                            pdfPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".pdf";
                                        }
                                        try
                                        {
                                            File.Create(pdfPath).Close();
                                        }
                                        catch
                                        {
                                        }
                                        if (File.Exists(pdfPath))
                                            File.Delete(pdfPath);
                                        else
                                            pdfPath = folderPath + "\\" + num.ToString() + ".pdf";
                                        MailPrinter printer = new MailPrinter();
                                        printer.FormattingFlags = MessageFormattingFlags.None;
                                        printer.Print(htmlMessage, pdfPath, PrintFormat.Pdf);
                                        if (File.Exists(htmlPath))
                                            File.Delete(htmlPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (iSavingType == 7)
                                {
                                    // Type 7 for a whole block, ending with officeConverter
                                    // turning the HTML file into a TIF.
                                    string emlPath = folderPath + "\\mail_" + num.ToString() + ".eml";
                                    message.Save(emlPath, SaveOptions.DefaultEml);
                                    try
                                    {
                                        MailMessage htmlMessage = MailMessage.Load(emlPath);
                                        string htmlPath = folderPath + "\\mail_" + num.ToString() + ".html";
                                        htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                        if (File.Exists(emlPath))
                                            File.Delete(emlPath);
                                        byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                        MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                        string attachmentNames = string.Empty;
                                        foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            if (attachment.LongFileName != null)
                                                attachmentName = attachment.LongFileName;
                                            else if (attachment.DisplayName != null)
                                                attachmentName = attachment.DisplayName;
                                            else if (attachment.FileName != null)
                                                attachmentName = attachment.FileName;
                                            attachmentName = GetAttachmentFileName(attachmentName);
                                            string attachmentFolder = folderPath + "\\AttachmentFiles";
                                            if (!Directory.Exists(attachmentFolder))
                                                Directory.CreateDirectory(attachmentFolder);
                                            string attachmentPath = attachmentFolder + "\\" + attachmentName;
                                            // An attachment name already in AttachmentFiles gets
                                            // num as a prefix.
                                            if (File.Exists(attachmentPath))
                                            {
                                                attachmentName = num.ToString() + "_" + attachmentName;
                                                attachmentPath = attachmentFolder + "\\" + attachmentName;
                                            }
                                            attachment.Save(attachmentPath);
                                            if (attachmentName.Length > 0)
                                            {
                                                attachmentNames += attachmentName;
                                                attachmentNames += ";";
                                            }
                                        }
                                        string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                        try
                                        {
                                            if (htmlMessage.Date.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.From.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.To.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.CC.Count > 0)
                                                header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.Bcc.Count > 0)
                                                header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Subject.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.StartDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.EndDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (attachmentNames.Length > 0)
                                                header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        header += "\n";
                                        header += Encoding.UTF8.GetString(bodyBytes);
                                        header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                        htmlMessage.HtmlBody = header;
                                        // The page must be written before conversion, because the
                                        // converter reads the file from disk.
                                        File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                        string fileName = GetFileNameFromMessage(htmlMessage, num, strTreePath);
                                        string tifPath = folderPath + "\\" + fileName + ".tif";
                                        if (File.Exists(tifPath))
                                        {
                                            tifPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".tif";
                                        }
                                        try
                                        {
                                            File.Create(tifPath).Close();
                                        }
                                        catch
                                        {
                                        }
                                        if (File.Exists(tifPath))
                                            File.Delete(tifPath);
                                        else
                                            tifPath = folderPath + "\\" + num.ToString() + ".tif";
                                        // TIF conversion from the HTML file, followed by removal
                                        // of the HTML.
                                        officeConverter.ConvertFile(htmlPath, tifPath, eDirection.TIF);
                                        if (File.Exists(htmlPath))
                                            File.Delete(htmlPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (iSavingType == 8)
                                {
                                    // Type 8 for a whole block, identical to type 7 except that
                                    // the output is DOC.
                                    string emlPath = folderPath + "\\mail_" + num.ToString() + ".eml";
                                    message.Save(emlPath, SaveOptions.DefaultEml);
                                    try
                                    {
                                        MailMessage htmlMessage = MailMessage.Load(emlPath);
                                        string htmlPath = folderPath + "\\mail_" + num.ToString() + ".html";
                                        htmlMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                        if (File.Exists(emlPath))
                                            File.Delete(emlPath);
                                        byte[] bodyBytes = File.ReadAllBytes(htmlPath);
                                        MapiMessage mapiMessage = MapiMessage.FromMailMessage(htmlMessage);
                                        string attachmentNames = string.Empty;
                                        foreach (MapiAttachment attachment in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            if (attachment.LongFileName != null)
                                                attachmentName = attachment.LongFileName;
                                            else if (attachment.DisplayName != null)
                                                attachmentName = attachment.DisplayName;
                                            else if (attachment.FileName != null)
                                                attachmentName = attachment.FileName;
                                            attachmentName = GetAttachmentFileName(attachmentName);
                                            string attachmentFolder = folderPath + "\\AttachmentFiles";
                                            if (!Directory.Exists(attachmentFolder))
                                                Directory.CreateDirectory(attachmentFolder);
                                            string attachmentPath = attachmentFolder + "\\" + attachmentName;
                                            // An attachment name already in AttachmentFiles gets
                                            // num as a prefix, so earlier files are not
                                            // overwritten.
                                            if (File.Exists(attachmentPath))
                                            {
                                                attachmentName = num.ToString() + "_" + attachmentName;
                                                attachmentPath = attachmentFolder + "\\" + attachmentName;
                                            }
                                            attachment.Save(attachmentPath);
                                            if (attachmentName.Length > 0)
                                            {
                                                attachmentNames += attachmentName;
                                                attachmentNames += ";";
                                            }
                                        }
                                        string header = "<table style='table-layout:fixed;font-family:Calibri,Sans;font-size:12pt;text-align:left;'  cellpadding='0' cellspacing='0' border='0' width='100%'>";
                                        try
                                        {
                                            if (htmlMessage.Date.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Sent:<td width='80%'>" + htmlMessage.Date.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.From.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>From: </td><td width='80%'>" + htmlMessage.From.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.To.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>To: </td><td width='80%'>" + htmlMessage.To.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.CC.Count > 0)
                                                header = header + "<tr><td width='20%'>Cc: </td><td width='80%'>" + htmlMessage.CC.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (htmlMessage.Bcc.Count > 0)
                                                header = header + "<tr><td width='20%'>Bcc: </td><td width='80%'>" + htmlMessage.Bcc.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Subject.ToString().Length > 0)
                                                header = header + "<tr><td  width='20%'>Subject: <td   width='80%'>" + calendarMapi.Subject + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.StartDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>Start Date: <td width='80%'>" + calendarMapi.StartDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.EndDate.ToString().Length > 0)
                                                header = header + "<tr><td width='20%'>End Date:<td width='80%'> " + calendarMapi.EndDate.ToString() + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (calendarMapi.Recurrence.RecurrencePattern != null)
                                                header += "<tr><td width='20%'>Recurrence:  <td  width='80%'>Calendar Recurrence<br>";
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (attachmentNames.Length > 0)
                                                header = header + "<tr><td width='20%'>Attachment Files: <td width='80%'>" + attachmentNames + "</td></tr>";
                                        }
                                        catch
                                        {
                                        }
                                        header += "\n";
                                        header += Encoding.UTF8.GetString(bodyBytes);
                                        header += "<hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr><hr>";
                                        htmlMessage.HtmlBody = header;
                                        // The page on disk is the input to the DOC conversion.
                                        File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(header));
                                        string fileName = GetFileNameFromMessage(htmlMessage, num, strTreePath);
                                        string docPath = folderPath + "\\" + fileName + ".doc";
                                        if (File.Exists(docPath))
                                        {
                                            docPath = folderPath + "\\" + fileName + "_" + num.ToString() + ".doc";
                                        }
                                        try
                                        {
                                            File.Create(docPath).Close();
                                        }
                                        catch
                                        {
                                        }
                                        if (File.Exists(docPath))
                                            File.Delete(docPath);
                                        else
                                            docPath = folderPath + "\\" + num.ToString() + ".doc";
                                        // DOC conversion from the HTML file, followed by removal
                                        // of the HTML.
                                        officeConverter.ConvertFile(htmlPath, docPath, eDirection.DOC);
                                        if (File.Exists(htmlPath))
                                            File.Delete(htmlPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when an error escapes the block loop, such as a failed whole-block
                    // load, and ends the run. The message is shown only while blCancelProcess is
                    // not set.
                    if (!blCancelProcess)
                        TopMostMessageBox.Show(ex.Message, strMessageBoxCaption);
                }
            }
            catch (Exception ex)
            {
                // Catches errors from the MBOX writer setup, shown under the same blCancelProcess
                // rule.
                if (!blCancelProcess)
                    TopMostMessageBox.Show(ex.Message, strMessageBoxCaption);
            }
        }

        /// <summary>
        /// Reduces an attachment name to its last path segment. Null or empty input comes back
        /// unchanged. The part after the last backslash, slash or colon is kept, so C:\docs\a.pdf
        /// gives a.pdf. A result made only of spaces and dots, such as .. from x/.., comes back as
        /// an empty string.
        /// </summary>
        private static string GetAttachmentFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            // The colon is treated as a separator along with both slashes, so a drive prefix such
            // as C:a.pdf also reduces to a.pdf.
            int index = name.LastIndexOfAny(new char[] { '\\', '/', ':' });
            string fileName = index >= 0 ? name.Substring(index + 1) : name;
            // Trimming is used only for this test. A name that passes is returned untrimmed, so "
            // a.pdf " keeps its spaces.
            if (fileName.Trim(' ', '.').Length == 0)
                return string.Empty;
            return fileName;
        }
    }
}
