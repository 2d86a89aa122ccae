using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace QuadeRio.Tests
{
    /// <summary>
    /// Picking sources, the trial, closing the window and the saved settings.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Only calendar files are expected as sources: the .ics and .vcs files become grid rows,
        /// the .txt note does not, and the subfolder path Work/Q1 is rebuilt under Mail.
        /// </summary>
        [Fact]
        public void PickedFolderIsMirroredBelowTheDestination()
        {
            using (Driver driver = new Driver())
            {
                driver.Write("top.ics", Driver.Event("Top", "20260105T100000Z"));
                driver.Write(Path.Combine("Work", "Q1", "deep.vcs"), Driver.Event("Deep", "20260105T100000Z"));
                driver.Write(Path.Combine("Work", "notes.txt"), "not a calendar");
                driver.Pick();
                Assert.Equal(2, driver.Get<DataGridView>("dataGridView1").Rows.Count);
                driver.Convert(1);
                // Assert.Equal compares arrays in order, so the deep file must come before top.msg
                // in whatever order Outputs returns.
                Assert.Equal(new[] { "Mail/Work/Q1/deep.msg", "Mail/top.msg" }, driver.Outputs());
            }
        }

        [Fact]
        public void PickedFilesAreTheOnlySources()
        {
            using (Driver driver = new Driver())
            {
                string picked = driver.Write("picked.ics", Driver.Event("Picked", "20260105T100000Z"));
                driver.Write("other.ics", Driver.Event("Other", "20260105T100000Z"));
                // Passing a path limits the sources to that one file, so other.ics in the same
                // folder never reaches Mail.
                driver.Pick(picked);
                driver.Convert(2);
                // Convert(2) produces .eml here, while Convert(1) in the other tests produces
                // .msg.
                Assert.Equal(new[] { "Mail/picked.eml" }, driver.Outputs());
            }
        }

        [Fact]
        public void TrialConvertsFiveItemsASessionThenAsksToRegister()
        {
            using (Driver driver = new Driver())
            {
                StringBuilder seven = new StringBuilder();
                // The loop builds seven events dated 20260101 to 20260107, two more than the five
                // the trial allows, so the cap is visible.
                for (int i = 1; i <= 7; i++)
                    seven.Append(Driver.Event("Event " + i, "2026010" + i + "T100000Z"));
                driver.Write("week.ics", seven.ToString());
                driver.Pick();
                driver.Convert(2);
                Assert.Equal(5, driver.Outputs().Length);
                Assert.Equal("5", driver.Get<Label>("lblConvertedCount").Text);
                // Boxes records the text of each message box in the order shown, and the second
                // one is checked here.
                Assert.Equal("304", driver.Boxes[1]);

                // The count holds for the session: a second run converts nothing.
                Directory.Delete(driver.Output, true);
                // The output folder was deleted first, so any file found after this run would have
                // to be new.
                driver.Convert(2);
                Assert.Empty(driver.Outputs());
            }
        }

        [Fact]
        public void ClosingTheWindowStopsBeforeTheNextFile()
        {
            using (Driver driver = new Driver())
            {
                driver.Write("a.ics", Driver.Event("A", "20260105T100000Z"));
                driver.Write("b.ics", Driver.Event("B", "20260105T100000Z"));
                driver.Write("c.ics", Driver.Event("C", "20260105T100000Z"));
                driver.Pick();
                // The user closes the window as soon as the first item shows.
                driver.Get<Label>("lblConvertedCount").TextChanged += (sender, e) => driver.Form.Close();
                driver.Convert(1);
                Assert.True(driver.Form.IsDisposed);
                // Only a.msg exists, so b.ics and c.ics were never converted.
                Assert.Equal(new[] { "Mail/a.msg" }, driver.Outputs());
                // The summary tells of an interrupted run (id 129) instead of a completed one.
                Assert.StartsWith("129237", driver.Boxes[0]);
            }
        }

        [Fact]
        public void SettingsOfARunComeBackOnTheNextStart()
        {
            // Declared outside the block so the second Driver can compare against the first run's
            // folder.
            string output;
            using (Driver driver = new Driver())
            {
                driver.Write("a.ics", Driver.Event("A", "20260105T100000Z"));
                driver.Pick();
                driver.Convert(3);
                output = driver.Output;
            }
            // A new Driver stands for a fresh start, which must read back the settings of the run
            // above.
            using (Driver driver = new Driver())
            {
                Assert.Equal(output, driver.Get<TextBox>("txtDestinationDir").Text);
                // Index 3 matches the argument given to Convert(3), so the chosen format was kept.
                Assert.Equal(3, driver.Get<ComboBox>("comboSaveFormat").SelectedIndex);
            }
        }
    }
}
