using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using QuadeRio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadeRio.Tests
{
    /// <summary>
    /// Drives the window as a user does: the program's own form, its handlers, and its message
    /// boxes closed as they come.
    /// </summary>
    public class Driver : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "quaderio-" + Guid.NewGuid().ToString("N"));
        public readonly frmMainControl Form;
        public readonly List<string> Boxes = new List<string>();
        private readonly HashSet<Form> closed = new HashSet<Form>();
        private readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer();

        public Driver(bool professional = false)
        {
            Directory.CreateDirectory(Root);
            Form = Program.CreateMainForm();
            Form.blProfessionalEd = professional;
            Form.Show();
            // Message boxes open modal loops on the window's thread, so a timer there closes them.
            boxCloser.Interval = 50;
            boxCloser.Tick += (sender, e) => CloseBoxes();
            boxCloser.Start();
            Application.DoEvents();
        }

        public string Source => Path.Combine(Root, "Mail");

        public string Output => Path.Combine(Root, "out");

        public string Write(string relativePath, string text)
        {
            string path = Path.Combine(Source, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public T Get<T>(string name)
        {
            return (T)typeof(frmMainControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
        }

        public void Set(string name, object value)
        {
            typeof(frmMainControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(Form, value);
        }

        public object Call(string name, params object[] args)
        {
            return typeof(frmMainControl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static).Invoke(Form, args);
        }

        // Picks the source folder (or, with files, those files) as btnSource does after its dialog.
        public void Pick(params string[] files)
        {
            Get<RadioButton>("rdbFiles").Checked = files.Length > 0;
            Call("ListSourceFiles", new object[] { files.Length > 0 ? files : new[] { Source } });
        }

        // Runs btnConvert for a format and waits until the window is idle again.
        public void Convert(int format)
        {
            Get<TextBox>("txtDestinationDir").Text = Output;
            Directory.CreateDirectory(Output);
            Get<ComboBox>("comboSaveFormat").SelectedIndex = format;
            Call("btnConvert_Click", null, EventArgs.Empty);
            Wait();
        }

        public void Wait()
        {
            DateTime limit = DateTime.Now.AddMinutes(3);
            while (Get<Thread>("TextConversionThread").IsAlive || (!Form.IsDisposed && !Get<Button>("btnConvert").Enabled))
            {
                Assert.True(DateTime.Now < limit, "the conversion did not end");
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Application.DoEvents();
        }

        // Mono's message box is a form of its own; each is closed once, on its own thread.
        private void CloseBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                if (closed.Add(box))
                {
                    Boxes.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.BeginInvoke(new MethodInvoker(box.Close));
                }
            }
        }

        public string[] Outputs()
        {
            return Directory.GetFiles(Output, "*", SearchOption.AllDirectories).Select(p => p.Substring(Output.Length + 1)).OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            boxCloser.Dispose();
            if (!Form.IsDisposed)
                Form.Close();
            Application.DoEvents();
            Directory.Delete(Root, true);
        }

        // One VCALENDAR block holding one event; extra lines go inside the VEVENT.
        public static string Event(string subject, string start, params string[] lines)
        {
            StringBuilder text = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\n");
            text.Append("SUMMARY:" + subject + "\r\nDTSTART:" + start + "\r\n");
            foreach (string line in lines)
                text.Append(line + "\r\n");
            return text.Append("END:VEVENT\r\nEND:VCALENDAR\r\n").ToString();
        }

        // Two events in separate blocks: the first with an organizer, an attendee, a weekly rule,
        // a body line that starts with "From " and an inline attachment (notes.txt, "Hello").
        public static readonly string Sample = Event("Team sync", "20260105T100000Z", "DTEND:20260105T110000Z",
            "DESCRIPTION:Agenda\\nFrom the top", "ORGANIZER;CN=Alice:mailto:alice@example.com",
            "ATTENDEE;CN=Bob;RSVP=TRUE:mailto:bob@example.com", "RRULE:FREQ=WEEKLY;BYDAY=MO",
            "ATTACH;ENCODING=BASE64;VALUE=BINARY;FILENAME=notes.txt:SGVsbG8=")
            + Event("Holiday", "20260210T090000Z", "DTEND:20260210T100000Z");

        // The sample's first start as the program shows it: in local time.
        public static readonly string SampleStart = new DateTime(2026, 1, 5, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString();

        // Runs a command-line tool and returns what it printed.
        public static string Run(string tool, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
