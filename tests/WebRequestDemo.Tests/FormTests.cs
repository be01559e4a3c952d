/*
 * Tests drive a shown Form1 through its private controls, fetched by reflection through Ui.Field,
 * and check what a user would see. One test starts the built program under mono and only checks
 * that it is still running after five seconds. The others click pattern tokens, generate names
 * from a pattern, and import a name list through Mono's own open-file dialog. A timer answers that
 * dialog by polling for the dialog's form.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace WebRequestDemo.Tests
{
    public class FormTests
    {
        [Fact]
        public void ProgramStartsAndKeepsRunning()
        {
            // Empty arguments start the program as a user would; a process still up after five
            // seconds counts as a pass.
            using (var program = Ui.Mono("WebRequestDemo.exe", ""))
            {
                try
                {
                    Assert.False(program.WaitForExit(5000), "the program ended");
                }
                finally
                {
                    // Only a process still running is killed, so a failed assert does not leave a
                    // window open for the later tests that share the display.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                }
            }
        }

        [Fact]
        public void TokenClicksBuildThePattern()
        {
            using (Form1 form = Ui.ShowForm())
            {
                MaskedTextBox pattern = Ui.Field<MaskedTextBox>(form, "textdm");
                // The pattern is cleared first so the assert sees only the two clicked tokens,
                // whatever the designer put in the box.
                pattern.Text = "";
                Ui.Click(Ui.Field<Label>(form, "dm1"));
                // Clicking dm1 and then label3 appends their tokens joined by '+'. After these two
                // clicks, label4 and label5 are expected to be disabled.
                Ui.Click(Ui.Field<Label>(form, "label3"));
                Assert.Equal("数字+字母", pattern.Text);
                Assert.False(Ui.Field<Label>(form, "label4").Enabled);
                Assert.False(Ui.Field<Label>(form, "label5").Enabled);
            }
        }

        [Fact]
        public void GenerateAddsNamesThatFollowThePattern()
        {
            using (Form1 form = Ui.ShowForm())
            {
                // The pattern is digit, letter, then a literal x; with the suffix .net, every
                // generated name must match ^[0-9][a-z]x\.net$.
                Ui.Field<MaskedTextBox>(form, "textdm").Text = "数字+字母+x";
                Ui.Field<MaskedTextBox>(form, "dm4").Text = ".net";
                Ui.Field<NumericUpDown>(form, "dmnum").Value = 40;
                // button2 is expected to add as many rows as dmnum holds, numbered from 0.
                Ui.Field<Button>(form, "button2").PerformClick();

                ListView rows = Ui.Field<ListView>(form, "listView1");
                Assert.Equal(40, rows.Items.Count);
                for (int i = 0; i < 40; i++)
                {
                    // Column 0 holds the row index as text and column 1 holds the generated name.
                    Assert.Equal(i.ToString(), rows.Items[i].Text);
                    Assert.Matches(new Regex("^[0-9][a-z]x\\.net$"), rows.Items[i].SubItems[1].Text);
                }
            }
        }

        [Fact]
        public void ImportAddsOneRowALineAndCancelAddsNothing()
        {
            // A random name means a leftover file from another run is never read in by mistake.
            string file = Path.Combine(Path.GetTempPath(), "import-" + Path.GetRandomFileName() + ".txt");
            File.WriteAllLines(file, new[] { "aa.com", "bb.net", "cc.org" });
            try
            {
                using (Form1 form = Ui.ShowForm())
                {
                    ListView rows = Ui.Field<ListView>(form, "listView1");
                    Import(form, file, "openSaveButton");
                    Assert.Equal(3, rows.Items.Count);
                    // Imported rows leave the third column empty; a lookup later fills it with 完成.
                    Assert.Equal(new[] { "0", "aa.com", "" }, new[] { rows.Items[0].Text, rows.Items[0].SubItems[1].Text, rows.Items[0].SubItems[2].Text });
                    Assert.Equal("2", rows.Items[2].Text);
                    Assert.Equal("cc.org", rows.Items[2].SubItems[1].Text);

                    // Cancelling the dialog must leave the three rows from the first import
                    // untouched.
                    Import(form, file, "cancelButton");
                    Assert.Equal(3, rows.Items.Count);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Clicks 导入域名列表 and, once Mono's open dialog shows, types the file name into it and
        /// clicks the named button.
        /// </summary>
        static void Import(Form1 form, string file, string button)
        {
            OpenFileDialog dialog = Ui.Field<OpenFileDialog>(form, "openFileDialog1");
            // A WinForms Timer ticks on this thread's message loop, which the modal dialog keeps
            // pumping, so it can answer the dialog from inside the blocking click below.
            using (Timer answer = new Timer())
            {
                answer.Interval = 100;
                answer.Tick += delegate
                {
                    // The dialog's private form only turns visible once the dialog is shown; until
                    // then each tick does nothing.
                    if (Ui.Field<Form>(dialog, "form").Visible)
                    {
                        // The timer is stopped first so a later tick cannot set the file name or
                        // click the button a second time.
                        answer.Stop();
                        Ui.Field<ComboBox>(dialog, "fileNameComboBox").Text = file;
                        Ui.Field<Button>(dialog, button).PerformClick();
                    }
                };
                answer.Start();
                // This click blocks until the dialog closes; disposing the timer afterwards ends
                // any polling still pending.
                Ui.Field<Button>(form, "BtnLoadNum").PerformClick();
            }
        }
    }
}
