// Stand-in for Aspose.Email's calendar part (a paid library that is not served here): reads
// the first event of an iCalendar (.ics) or vCalendar 1.0 (.vcs) text and writes it back as an
// iCalendar request. Only the members that the program calls, and what they need, are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Calendar
{
    /// <summary>
    /// Only Msg is defined in this stub, unlike Aspose.Email, whose AppointmentSaveFormat also has
    /// Ics.
    /// </summary>
    public enum AppointmentSaveFormat
    {
        Msg
    }

    public class Appointment
    {
        internal string Summary;
        internal string Location;
        internal string Description;
        internal DateTime StartDate;
        internal DateTime EndDate;
        internal MailAddress Organizer;
        internal string Rrule;
        internal List<MapiAttachment> Attachments = new List<MapiAttachment>();

        public MailAddressCollection Attendees { get; } = new MailAddressCollection();

        public static Appointment Load(string path)
        {
            return Parse(File.ReadAllText(path, Encoding.UTF8));
        }

        public AlternateView RequestApointment()
        {
            return new AlternateView(ToICalendar("REQUEST"), "text/calendar; method=REQUEST");
        }

        // Reads the first VEVENT (vCalendar 1.0 and iCalendar alike); the END lines may be missing.
        internal static Appointment Parse(string text)
        {
            text = text.Replace("\r\n", "\n").Replace('\r', '\n');
            text = text.Replace("\n ", "").Replace("\n\t", "");
            Appointment appointment = new Appointment();
            int start = text.IndexOf("BEGIN:VEVENT", StringComparison.OrdinalIgnoreCase);
            if (start == -1)
                return appointment;
            string[] lines = text.Substring(start).Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.StartsWith("END:VEVENT", StringComparison.OrdinalIgnoreCase))
                    break;
                // vCalendar 1.0 folds quoted-printable values with a soft line break.
                while (line.EndsWith("=") && line.IndexOf("QUOTED-PRINTABLE", StringComparison.OrdinalIgnoreCase) != -1 && i + 1 < lines.Length)
                    line = line.Substring(0, line.Length - 1) + lines[++i];
                int colon = ValueStart(line);
                if (colon == -1)
                    continue;
                string[] head = line.Substring(0, colon).Split(';');
                Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int p = 1; p < head.Length; p++)
                {
                    int eq = head[p].IndexOf('=');
                    if (eq != -1)
                        parameters[head[p].Substring(0, eq)] = head[p].Substring(eq + 1).Trim('"');
                    else
                        parameters[head[p]] = string.Empty;
                }
                string value = line.Substring(colon + 1);
                string encoding;
                if (parameters.TryGetValue("ENCODING", out encoding) && encoding.Equals("QUOTED-PRINTABLE", StringComparison.OrdinalIgnoreCase))
                    value = DecodeQuotedPrintable(value);
                switch (head[0].ToUpperInvariant())
                {
                    case "SUMMARY": appointment.Summary = Unescape(value); break;
                    case "LOCATION": appointment.Location = Unescape(value); break;
                    case "DESCRIPTION": appointment.Description = Unescape(value); break;
                    case "DTSTART": appointment.StartDate = ParseDate(value, parameters); break;
                    case "DTEND": appointment.EndDate = ParseDate(value, parameters); break;
                    case "RRULE": appointment.Rrule = value; break;
                    case "ORGANIZER": appointment.Organizer = ParseAddress(value, parameters); break;
                    case "ATTENDEE": appointment.Attendees.Add(ParseAddress(value, parameters)); break;
                    case "ATTACH":
                        if (parameters.TryGetValue("ENCODING", out encoding) && (encoding.Equals("BASE64", StringComparison.OrdinalIgnoreCase) || encoding.Equals("B", StringComparison.OrdinalIgnoreCase)))
                        {
                            string name;
                            if (!parameters.TryGetValue("FILENAME", out name) && !parameters.TryGetValue("X-FILENAME", out name))
                                name = "attachment";
                            appointment.Attachments.Add(new MapiAttachment(name, Convert.FromBase64String(value.Trim())));
                        }
                        break;
                }
            }
            if (appointment.EndDate == DateTime.MinValue)
                appointment.EndDate = appointment.StartDate;
            return appointment;
        }

        internal string ToICalendar(string method)
        {
            StringBuilder text = new StringBuilder();
            AppendLine(text, "BEGIN:VCALENDAR");
            AppendLine(text, "VERSION:2.0");
            AppendLine(text, "PRODID:-//QuadeRio//Aspose.Email stand-in//EN");
            AppendLine(text, "METHOD:" + method);
            AppendLine(text, "BEGIN:VEVENT");
            AppendLine(text, "UID:" + Guid.NewGuid().ToString());
            AppendLine(text, "DTSTART:" + StartDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            AppendLine(text, "DTEND:" + EndDate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            if (Summary != null)
                AppendLine(text, "SUMMARY:" + Escape(Summary));
            if (Location != null)
                AppendLine(text, "LOCATION:" + Escape(Location));
            if (Description != null)
                AppendLine(text, "DESCRIPTION:" + Escape(Description));
            if (Organizer != null)
                AppendLine(text, "ORGANIZER;CN=\"" + Organizer.DisplayName + "\":mailto:" + Organizer.Address);
            for (int i = 0; i < Attendees.Count; i++)
                AppendLine(text, "ATTENDEE;CN=\"" + Attendees[i].DisplayName + "\";RSVP=TRUE:mailto:" + Attendees[i].Address);
            if (Rrule != null)
                AppendLine(text, "RRULE:" + Rrule);
            foreach (MapiAttachment attachment in Attachments)
                AppendLine(text, "ATTACH;ENCODING=BASE64;VALUE=BINARY;X-FILENAME=\"" + attachment.LongFileName + "\":" + Convert.ToBase64String(attachment.Data));
            AppendLine(text, "END:VEVENT");
            AppendLine(text, "END:VCALENDAR");
            return text.ToString();
        }

        // Lines longer than 75 characters are folded, as RFC 5545 asks.
        private static void AppendLine(StringBuilder text, string line)
        {
            for (int i = 0; i < line.Length; i += 74)
            {
                if (i > 0)
                    text.Append(' ');
                text.Append(line, i, Math.Min(74, line.Length - i)).Append("\r\n");
            }
        }

        // The name and parameters end at the first colon that is not inside a quoted parameter.
        private static int ValueStart(string line)
        {
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                    quoted = !quoted;
                else if (line[i] == ':' && !quoted)
                    return i;
            }
            return -1;
        }

        private static MailAddress ParseAddress(string value, Dictionary<string, string> parameters)
        {
            if (value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                value = value.Substring(7);
            string name;
            parameters.TryGetValue("CN", out name);
            return new MailAddress(value.Trim(), name);
        }

        private static DateTime ParseDate(string value, Dictionary<string, string> parameters)
        {
            value = value.Trim();
            bool utc = value.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            if (utc)
                value = value.Substring(0, value.Length - 1);
            DateTime date = DateTime.ParseExact(value, new string[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            if (utc)
                return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
            string tzid;
            if (parameters.TryGetValue("TZID", out tzid))
            {
                try
                {
                    return TimeZoneInfo.ConvertTime(date, TimeZoneInfo.FindSystemTimeZoneById(tzid), TimeZoneInfo.Local);
                }
                catch (Exception)
                {
                    // An unknown zone leaves the time as written, like a floating time.
                }
            }
            return DateTime.SpecifyKind(date, DateTimeKind.Local);
        }

        private static string Unescape(string value)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    text.Append(next == 'n' || next == 'N' ? '\n' : next);
                }
                else
                    text.Append(value[i]);
            }
            return text.ToString();
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\n").Replace("\n", "\\n");
        }

        private static string DecodeQuotedPrintable(string value)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '=' && i + 2 < value.Length && Uri.IsHexDigit(value[i + 1]) && Uri.IsHexDigit(value[i + 2]))
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(value[i].ToString()));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
