// Stand-in for Aspose.Email's MailMessage (a paid library that is not served here). MIME is read
// and written through MimeKit, Outlook MSG is written through MsgKit and read through MsgReader.
// Only the members that the program calls, and what they need, are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using MimeKit;
using MsgReader.Outlook;

namespace Aspose.Email
{
    public class MailAddress
    {
        public MailAddress(string address, string displayName)
        {
            Address = address ?? string.Empty;
            DisplayName = string.IsNullOrEmpty(displayName) ? Address : displayName;
        }

        public string Address { get; }

        public string DisplayName { get; }

        public override string ToString()
        {
            return Address;
        }
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public override string ToString()
        {
            return string.Join(", ", ConvertAll(address => address.Address));
        }
    }

    public class AlternateView
    {
        internal AlternateView(string content, string mediaType)
        {
            Content = content;
            MediaType = mediaType;
        }

        internal string Content { get; }

        internal string MediaType { get; }

        internal bool IsCalendar
        {
            get { return MediaType.StartsWith("text/calendar", StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>
    /// Only four default options exist in this stub, unlike Aspose.Email's SaveOptions, which also
    /// offers others such as DefaultMsg.
    /// </summary>
    public class SaveOptions
    {
        internal enum Kind { Eml, Mhtml, Html, Msg }

        private SaveOptions(Kind format)
        {
            Format = format;
        }

        internal Kind Format { get; }

        public static SaveOptions DefaultEml { get; } = new SaveOptions(Kind.Eml);

        public static SaveOptions DefaultMhtml { get; } = new SaveOptions(Kind.Mhtml);

        public static SaveOptions DefaultHtml { get; } = new SaveOptions(Kind.Html);

        public static SaveOptions DefaultMsgUnicode { get; } = new SaveOptions(Kind.Msg);
    }

    public class MailMessage
    {
        internal string Body;
        internal List<AlternateView> AlternateViews = new List<AlternateView>();
        internal List<MapiAttachment> Attachments = new List<MapiAttachment>();

        public string Subject { get; set; }

        public MailAddress From { get; set; }

        public MailAddressCollection To { get; } = new MailAddressCollection();

        public MailAddressCollection CC { get; } = new MailAddressCollection();

        public MailAddressCollection Bcc { get; } = new MailAddressCollection();

        public DateTime Date { get; set; }

        public string HtmlBody { get; set; }

        public Encoding BodyEncoding { get; set; } = Encoding.UTF8;

        public void AddAlternateView(AlternateView view)
        {
            AlternateViews.Add(view);
        }

        // An Outlook MSG (a compound file) is read through MsgReader, anything else as MIME.
        public static MailMessage Load(string path)
        {
            byte[] signature = new byte[4];
            using (FileStream stream = File.OpenRead(path))
                stream.Read(signature, 0, 4);
            if (signature[0] == 0xD0 && signature[1] == 0xCF && signature[2] == 0x11 && signature[3] == 0xE0)
                return LoadMsg(path);
            return FromMime(MimeMessage.Load(path));
        }

        public void Save(string path, SaveOptions options)
        {
            switch (options.Format)
            {
                case SaveOptions.Kind.Eml:
                    ToMime().WriteTo(path);
                    break;
                case SaveOptions.Kind.Mhtml:
                    SaveMhtml(path);
                    break;
                case SaveOptions.Kind.Html:
                    File.WriteAllText(path, "<html><head><meta charset=\"utf-8\"></head><body>" + HtmlText() + "</body></html>", new UTF8Encoding(false));
                    break;
                case SaveOptions.Kind.Msg:
                    SaveMsg(path);
                    break;
            }
        }

        internal AlternateView CalendarView
        {
            get { return AlternateViews.Find(view => view.IsCalendar); }
        }

        // The HTML body, or else the text body escaped.
        internal string HtmlText()
        {
            if (!string.IsNullOrEmpty(HtmlBody))
                return HtmlBody;
            return WebUtility.HtmlEncode(Body ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "<br>\n");
        }

        internal MimeMessage ToMime()
        {
            MimeMessage mime = new MimeMessage();
            if (From != null)
                mime.From.Add(new MailboxAddress(From.DisplayName, From.Address));
            AddAddresses(mime.To, To);
            AddAddresses(mime.Cc, CC);
            AddAddresses(mime.Bcc, Bcc);
            mime.Subject = Subject ?? string.Empty;
            if (Date != DateTime.MinValue)
                mime.Date = Date;
            Multipart alternative = new Multipart("alternative");
            TextPart plain = new TextPart("plain");
            plain.SetText(BodyEncoding, Body ?? string.Empty);
            alternative.Add(plain);
            if (!string.IsNullOrEmpty(HtmlBody))
            {
                TextPart html = new TextPart("html");
                html.SetText(BodyEncoding, HtmlBody);
                alternative.Add(html);
            }
            foreach (AlternateView view in AlternateViews)
            {
                ContentType type = ContentType.Parse(view.MediaType);
                TextPart part = new TextPart(type.MediaSubtype) { Text = view.Content };
                foreach (Parameter parameter in type.Parameters)
                    part.ContentType.Parameters.Add(parameter.Name, parameter.Value);
                alternative.Add(part);
            }
            MimeEntity body = alternative.Count == 1 ? alternative[0] : alternative;
            if (Attachments.Count > 0)
            {
                Multipart mixed = new Multipart("mixed");
                mixed.Add(body);
                foreach (MapiAttachment attachment in Attachments)
                {
                    mixed.Add(new MimePart(MimeTypes.GetMimeType(attachment.LongFileName))
                    {
                        Content = new MimeContent(new MemoryStream(attachment.Data)),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = attachment.LongFileName
                    });
                }
                body = mixed;
            }
            mime.Body = body;
            return mime;
        }

        private static void AddAddresses(InternetAddressList list, MailAddressCollection addresses)
        {
            foreach (MailAddress address in addresses)
                list.Add(new MailboxAddress(address.DisplayName, address.Address));
        }

        private static MailMessage FromMime(MimeMessage mime)
        {
            MailMessage message = new MailMessage();
            message.Subject = mime.Subject;
            foreach (MailboxAddress address in mime.From.Mailboxes)
            {
                message.From = new MailAddress(address.Address, address.Name);
                break;
            }
            foreach (MailboxAddress address in mime.To.Mailboxes)
                message.To.Add(new MailAddress(address.Address, address.Name));
            foreach (MailboxAddress address in mime.Cc.Mailboxes)
                message.CC.Add(new MailAddress(address.Address, address.Name));
            foreach (MailboxAddress address in mime.Bcc.Mailboxes)
                message.Bcc.Add(new MailAddress(address.Address, address.Name));
            message.Date = mime.Date.LocalDateTime;
            message.Body = mime.TextBody;
            message.HtmlBody = mime.HtmlBody;
            foreach (MimeEntity part in mime.BodyParts)
            {
                TextPart text = part as TextPart;
                if (text != null && part.ContentType.IsMimeType("text", "calendar"))
                    message.AlternateViews.Add(new AlternateView(text.Text, part.ContentType.MimeType));
            }
            foreach (MimeEntity part in mime.Attachments)
            {
                MimePart file = part as MimePart;
                if (file == null)
                    continue;
                using (MemoryStream data = new MemoryStream())
                {
                    file.Content.DecodeTo(data);
                    message.Attachments.Add(new MapiAttachment(file.FileName, data.ToArray()));
                }
            }
            return message;
        }

        // An appointment MSG also gives its calendar back as a text/calendar view.
        private static MailMessage LoadMsg(string path)
        {
            using (MsgReader.Outlook.Storage.Message msg = new MsgReader.Outlook.Storage.Message(path))
            {
                MailMessage message = new MailMessage();
                message.Subject = msg.Subject;
                if (msg.Sender != null)
                    message.From = new MailAddress(msg.Sender.Email, msg.Sender.DisplayName);
                foreach (MsgReader.Outlook.Storage.Recipient recipient in msg.Recipients)
                {
                    MailAddress address = new MailAddress(recipient.Email, recipient.DisplayName);
                    if (recipient.Type == RecipientType.Cc)
                        message.CC.Add(address);
                    else if (recipient.Type == RecipientType.Bcc)
                        message.Bcc.Add(address);
                    else
                        message.To.Add(address);
                }
                DateTimeOffset? sent = msg.SentOn ?? msg.CreationTime;
                message.Date = sent.HasValue ? sent.Value.LocalDateTime : DateTime.MinValue;
                message.Body = msg.BodyText;
                message.HtmlBody = msg.BodyHtml;
                foreach (object item in msg.Attachments)
                {
                    MsgReader.Outlook.Storage.Attachment attachment = item as MsgReader.Outlook.Storage.Attachment;
                    if (attachment != null)
                        message.Attachments.Add(new MapiAttachment(attachment.FileName, attachment.Data));
                }
                if (msg.Appointment != null)
                {
                    Appointment appointment = new Appointment();
                    appointment.Summary = msg.Subject;
                    appointment.Location = msg.Appointment.Location;
                    appointment.Description = msg.BodyText;
                    appointment.StartDate = msg.Appointment.Start.Value.LocalDateTime;
                    appointment.EndDate = msg.Appointment.End.Value.LocalDateTime;
                    appointment.Organizer = message.From;
                    appointment.Attendees.AddRange(message.To);
                    appointment.Attachments.AddRange(message.Attachments);
                    message.AddAlternateView(appointment.RequestApointment());
                }
                return message;
            }
        }

        private void SaveMsg(string path)
        {
            MsgKit.Sender sender = new MsgKit.Sender(From != null ? From.Address : string.Empty, From != null ? From.DisplayName : string.Empty);
            using (MsgKit.Email email = new MsgKit.Email(sender, Subject ?? string.Empty))
            {
                foreach (MailAddress address in To)
                    email.Recipients.AddTo(address.Address, address.DisplayName);
                foreach (MailAddress address in CC)
                    email.Recipients.AddCc(address.Address, address.DisplayName);
                foreach (MailAddress address in Bcc)
                    email.Recipients.AddBcc(address.Address, address.DisplayName);
                email.BodyText = Body;
                email.BodyHtml = HtmlBody;
                if (Date != DateTime.MinValue)
                    email.SentOn = Date.ToUniversalTime();
                foreach (MapiAttachment attachment in Attachments)
                    email.Attachments.Add(new MemoryStream(attachment.Data), attachment.LongFileName);
                email.Save(path);
            }
        }

        // The header table and the HTML body as a multipart/related web archive; an appointment
        // also shows its start and end.
        private void SaveMhtml(string path)
        {
            StringBuilder html = new StringBuilder("<html><body><table>");
            AddRow(html, "From", From != null ? From.ToString() : string.Empty);
            AddRow(html, "Sent", Date.ToString());
            AddRow(html, "To", To.ToString());
            AddRow(html, "Subject", Subject);
            if (CalendarView != null)
            {
                Appointment appointment = Appointment.Parse(CalendarView.Content);
                AddRow(html, "Start", appointment.StartDate.ToString());
                AddRow(html, "End", appointment.EndDate.ToString());
            }
            html.Append("</table><hr>").Append(HtmlText()).Append("</body></html>");
            MimeMessage mime = new MimeMessage();
            if (From != null)
                mime.From.Add(new MailboxAddress(From.DisplayName, From.Address));
            mime.Subject = Subject ?? string.Empty;
            Multipart related = new Multipart("related");
            related.Add(new TextPart("html") { Text = html.ToString() });
            mime.Body = related;
            mime.WriteTo(path);
        }

        private static void AddRow(StringBuilder html, string name, string value)
        {
            html.Append("<tr><td>").Append(name).Append(":</td><td>").Append(WebUtility.HtmlEncode(value ?? string.Empty)).Append("</td></tr>");
        }
    }
}
