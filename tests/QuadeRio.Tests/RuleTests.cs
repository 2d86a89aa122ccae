/*
 * These tests check the rules the conversions depend on. The form's private helpers for output
 * names and attachment names are called through reflection, and small conversions check how a
 * calendar file is split into items. They also check which message boxes the program shows for
 * unreadable items and for files with no calendar, and what happens when no office suite is found.
 */
using System;
using System.IO;
using System.Linq;
using Aspose.Email;
using MimeKit;
using Xunit;

namespace QuadeRio.Tests
{
    /// <summary>
    /// The rules the conversions rest on: output names, attachment names, how a calendar file is
    /// cut into items, and the missing office suite.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void NamingModesBuildNamesFromTheMessage()
        {
            using (Driver driver = new Driver())
            {
                MailMessage message = new MailMessage();
                message.Subject = " Plan: a/b? ";
                message.From = new MailAddress("al<i>ce@example.com", null);
                message.Date = new DateTime(2026, 1, 5, 9, 7, 3);
                // Sets the iFileNaming mode on the form, then asks for the name of the same
                // message with item number 42 and the given source path.
                Func<int, string, string> name = (mode, source) =>
                {
                    driver.Set("iFileNaming", mode);
                    return (string)driver.Call("GetFileNameFromMessage", message, 42, source);
                };
                // Mode 0: the source file's name without its extension, or nothing without a folder.
                Assert.Equal("box.v1", name(0, "C:\\a\\box.v1.ics"));
                // The subject " Plan: a/b? " is trimmed and each ':', '/' and '?' becomes '_',
                // which gives "Plan_ a_b_"; the later asserts rely on this.
                Assert.Equal(string.Empty, name(0, "box.ics"));
                // The ids 75 and 78 stand for the hidden separators.
                Assert.Equal("Plan_ a_b_" + "75" + "5" + "78" + "1" + "78" + "2026", name(1, "C:\\box.ics"));
                // In mode 2, '<' and '>' in the sender become '_', and the date runs from year to
                // day. Mode 1 gives the date from day to year. Neither pads its numbers, so
                // January 5 is "1" and "5".
                Assert.Equal("al_i_ce@example.com75Plan_ a_b_752026781785", name(2, "C:\\box.ics"));
                // Mode 6 writes the year, month, day, hour and minute, with nothing between the
                // hour and the minute, and leaves out the seconds (3).
                Assert.Equal("2026" + "78" + "1" + "78" + "5" + "78" + "9" + "7", name(6, "C:\\box.ics"));
                // Mode 10 uses only the item number passed in.
                Assert.Equal("42", name(10, "C:\\box.ics"));
                Assert.Equal(string.Empty, name(11, "C:\\box.ics"));

                // A missing subject leaves its part empty.
                message.Subject = null;
                Assert.Equal("75" + "5" + "78" + "1" + "78" + "2026", name(1, "C:\\box.ics"));
            }
        }

        [Fact]
        public void AttachmentNamesLoseTheirFolders()
        {
            Func<string, string> name = n => (string)typeof(frmMainControl).GetMethod("GetAttachmentFileName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { n });
            // Only the text after the last '\', '/' or ':' is kept. A trailing ".." gives an empty
            // name, and null passes through as null.
            Assert.Equal("a.txt", name("C:\\docs\\a.txt"));
            Assert.Equal("b.pdf", name("x/y:b.pdf"));
            Assert.Equal(string.Empty, name("C:\\docs\\.."));
            Assert.Null(name(null));
        }

        [Fact]
        public void EachCalendarBlockOfAFileIsAnItem()
        {
            using (Driver driver = new Driver())
            {
                driver.Write("three.ics", Driver.Event("One", "20260105T100000Z") + Driver.Event("Two", "20260106T100000Z") + Driver.Event("Three", "20260107T100000Z"));
                driver.Pick();
                driver.Convert(2);
                // The first item keeps the plain name and the rest are numbered from _2. In
                // ordinal order "three.eml" comes before "three_2.eml", so the subjects below line
                // up with the order of the blocks.
                Assert.Equal(new[] { "Mail/three.eml", "Mail/three_2.eml", "Mail/three_3.eml" }, driver.Outputs());
                Assert.Equal(new[] { "One", "Two", "Three" }, driver.Outputs().Select(o => MimeMessage.Load(Path.Combine(driver.Output, o)).Subject).ToArray());
            }
        }

        [Fact]
        public void EachIcalBlockInACalendarIsAnItem()
        {
            using (Driver driver = new Driver())
            {
                // Here a single VCALENDAR wraps two <ical> blocks, and each of them must still
                // become its own item.
                driver.Write("wrapped.ics", "BEGIN:VCALENDAR\r\n<ical>\r\nBEGIN:VEVENT\r\nSUMMARY:First\r\nDTSTART:20260105T100000Z\r\nEND:VEVENT\r\n</ical>\r\n"
                    + "<ical>\r\nBEGIN:VEVENT\r\nSUMMARY:Second\r\nDTSTART:20260106T100000Z\r\nEND:VEVENT\r\n</ical>\r\nEND:VCALENDAR\r\n");
                driver.Pick();
                driver.Convert(2);
                Assert.Equal(new[] { "First", "Second" }, driver.Outputs().Select(o => MimeMessage.Load(Path.Combine(driver.Output, o)).Subject).ToArray());
            }
        }

        [Fact]
        public void AnItemThatCannotBeReadIsReported()
        {
            using (Driver driver = new Driver())
            {
                // A start date in a form the calendar reader does not take, in a plain block and
                // in an <ical> block.
                driver.Write("a.ics", Driver.Event("Broken", "2026-01-05"));
                driver.Write("b.ics", "BEGIN:VCALENDAR\r\n<ical>\r\nBEGIN:VEVENT\r\nSUMMARY:Broken\r\nDTSTART:2026-01-05\r\nEND:VEVENT\r\n</ical>\r\nEND:VCALENDAR\r\n");
                driver.Pick();
                driver.Convert(2);
                Assert.Empty(driver.Outputs());
                // Only the boxes shown before the first one starting with "168237" are counted,
                // and there must be exactly one for each broken file.
                Assert.Equal(2, driver.Boxes.TakeWhile(box => !box.StartsWith("168237")).Count());
            }
        }

        [Fact]
        public void FileWithoutCalendarGivesNothing()
        {
            using (Driver driver = new Driver())
            {
                driver.Write("empty.ics", "no calendar here\r\n");
                driver.Pick();
                driver.Convert(1);
                Assert.Empty(driver.Outputs());
                // When nothing is converted, the first box starts with "168237" and the count
                // label stays at "0".
                Assert.StartsWith("168237", driver.Boxes[0]);
                Assert.Equal("0", driver.Get<System.Windows.Forms.Label>("lblConvertedCount").Text);
            }
        }

        [Fact]
        public void WithoutAnOfficeSuiteDocShowsItsMessage()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            using (Driver driver = new Driver(true))
            {
                driver.Write("a.ics", Driver.Event("A", "20260105T100000Z"));
                driver.Pick();
                // With no soffice on PATH, the stub's InitWord returns 4 instead of 0.
                Environment.SetEnvironmentVariable("PATH", "/nonexistent");
                try
                {
                    driver.Convert(10);
                }
                finally
                {
                    // PATH belongs to the whole process, so it is put back even when the run
                    // fails, or the later tests could not find their tools.
                    Environment.SetEnvironmentVariable("PATH", path);
                }
                // The only box expected is "1505", and no file may be written.
                Assert.Equal(new[] { "1505" }, driver.Boxes.ToArray());
                Assert.Empty(driver.Outputs());
            }
        }
    }
}
