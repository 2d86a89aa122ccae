// Stand-in for Aspose.Email's MAPI part (a paid library that is not served here): a message's
// attachments, and an appointment that is saved as an Outlook MSG through MsgKit. Only the
// members that the program calls, and what they need, are here.
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Email.Calendar;

namespace Aspose.Email.Mapi
{
    public interface IMapiMessageItem
    {
    }

    public enum MapiRecipientType
    {
        MAPI_TO = 1
    }

    public class MapiConversionOptions
    {
        public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
    }

    public class MapiAttachment
    {
        internal MapiAttachment(string name, byte[] data)
        {
            LongFileName = name;
            DisplayName = name;
            FileName = name;
            Data = data;
        }

        internal byte[] Data { get; }

        public string LongFileName { get; }

        public string DisplayName { get; }

        public string FileName { get; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Data);
        }
    }

    public class MapiRecipientCollection : List<MailAddress>
    {
        /// <summary>
        /// The recipient type is ignored in this stub, so every entry is stored as a plain address,
        /// unlike Aspose.Email, which keeps the type.
        /// </summary>
        public void Add(string displayName, string emailAddress, MapiRecipientType recipientType)
        {
            Add(new MailAddress(emailAddress, displayName));
        }
    }

    public class MapiCalendarAttendees
    {
        public MapiRecipientCollection AppointmentRecipients { get; set; } = new MapiRecipientCollection();

        public bool ResponseRequested { get; set; }
    }

    public class MapiCalendarRecurrence
    {
        internal MapiCalendarRecurrence(string pattern)
        {
            RecurrencePattern = pattern;
        }

        /// <summary>
        /// Holds the raw RRULE text here, not a parsed pattern object as in Aspose.Email.
        /// </summary>
        public string RecurrencePattern { get; }
    }

    public class MapiMessage : IMapiMessageItem
    {
        private readonly MailMessage message;

        private MapiMessage(MailMessage message)
        {
            this.message = message;
        }

        public List<MapiAttachment> Attachments
        {
            get { return message.Attachments; }
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return new MapiMessage(message);
        }

        /// <summary>
        /// The conversion options are ignored in this stub, unlike Aspose.Email, which uses them to
        /// choose the MSG format.
        /// </summary>
        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            return new MapiMessage(message);
        }

        // A message with a calendar view becomes that appointment; any other stays a message.
        public IMapiMessageItem ToMapiMessageItem()
        {
            AlternateView view = message.CalendarView;
            if (view == null)
                return this;
            return new MapiCalendar(Appointment.Parse(view.Content));
        }
    }

    public class MapiCalendar : IMapiMessageItem
    {
        private readonly Appointment appointment;

        internal MapiCalendar(Appointment appointment)
        {
            this.appointment = appointment;
            foreach (MailAddress attendee in appointment.Attendees)
                Attendees.AppointmentRecipients.Add(attendee.DisplayName, attendee.Address, MapiRecipientType.MAPI_TO);
            if (appointment.Rrule != null)
                Recurrence = new MapiCalendarRecurrence(appointment.Rrule);
        }

        public string Subject
        {
            get { return appointment.Summary; }
        }

        public DateTime StartDate
        {
            get { return appointment.StartDate; }
        }

        public DateTime EndDate
        {
            get { return appointment.EndDate; }
        }

        public MapiCalendarRecurrence Recurrence { get; }

        public MapiCalendarAttendees Attendees { get; set; } = new MapiCalendarAttendees();

        /// <summary>
        /// The format is ignored in this stub, so every call writes an Outlook MSG, unlike
        /// Aspose.Email, which writes iCalendar for Ics.
        /// </summary>
        public void Save(string path, AppointmentSaveFormat format)
        {
            using (FileStream stream = File.Create(path))
                Save(stream);
        }

        // An Outlook appointment: organizer as sender, attendees as recipients.
        internal void Save(Stream stream)
        {
            MailAddress organizer = appointment.Organizer ?? new MailAddress(string.Empty, string.Empty);
            using (MsgKit.Appointment msg = new MsgKit.Appointment(new MsgKit.Sender(organizer.Address, organizer.DisplayName), appointment.Summary ?? string.Empty))
            {
                foreach (MailAddress recipient in Attendees.AppointmentRecipients)
                    msg.Recipients.AddTo(recipient.Address, recipient.DisplayName);
                msg.Location = appointment.Location;
                msg.MeetingStart = appointment.StartDate;
                msg.MeetingEnd = appointment.EndDate;
                msg.BodyText = appointment.Description;
                foreach (MapiAttachment attachment in appointment.Attachments)
                    msg.Attachments.Add(new MemoryStream(attachment.Data), attachment.LongFileName);
                msg.Save(stream);
            }
        }
    }
}
