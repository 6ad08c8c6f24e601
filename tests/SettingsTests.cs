/*
 * Tests the tab's toolbar dialogs and what each leaves behind. Settings must write autoexit.dat
 * and the UseClient value on OK, and change neither on Cancel. Statistics must list each action
 * and keep it after the in-memory table is dropped. About must show the version and link, and
 * Support and Help must name what they open. The first-start dialog must stay away once its box is
 * ticked. Dialogs are answered through Harness.Dialogs before the click that opens them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.HomeServer.Controls;
using Microsoft.HomeServer.HomeServerConsoleTab.AutoExit;
using Xunit;

namespace HomeServerConsoleTab.AutoExit.Tests
{
    public class SettingsTests
    {
        static readonly string ConfigPath = Path.Combine(Harness.Data, "autoexit.dat");

        [Fact]
        public void Settings_OkSavesEachValueForTheNextActionAndCancelChangesNothing()
        {
            using (Harness h = new Harness().Open())
            {
                h.Dialogs(form =>
                {
                    Harness.All(form).OfType<PropertyPageEditableTextBoxField>().Single().Text = "Bye";
                    // Sets the warning time-out to 5.
                    Harness.All(form).OfType<NumericUpDown>().Single().Value = 5;
                    Harness.All(form).OfType<CheckBox>().Single(c => c.Text.StartsWith("Force")).Checked = true;
                    Harness.All(form).OfType<CheckBox>().Single(c => c.Text == "Use Client").Checked = false;
                    Harness.Ok(form);
                });
                h.ToolBar("Settings");
                // The default of 1 in the read makes a missing value fail the check.
                Assert.Equal(0, Utility.ReadIntFromRegistry(Harness.Key, "UseClient", 1));
                // The settings take effect at once: force turns Shut Down into method 2, with
                // timeout 5 and "Bye (shutting down)". UseClient off sends it to the engine.
                Assert.Equal("sengcore: AESystemCall method=2 machine=127.0.0.2 timeout=5 reason=0x80040001 message=Bye (shutting down)\n",
                    Harness.Stdout(() => h.Menu("DESKTOP", "Shut Down"), o => o.Contains("\n")));

                // The file as saved by OK; Cancel must leave it byte for byte, even though two
                // fields were changed.
                string saved = File.ReadAllText(ConfigPath);
                h.Dialogs(form =>
                {
                    Harness.All(form).OfType<PropertyPageEditableTextBoxField>().Single().Text = "Other";
                    Harness.All(form).OfType<CheckBox>().Single(c => c.Text == "Use Client").Checked = true;
                    Harness.Click("Cancel")(form);
                });
                h.ToolBar("Settings");
                Assert.Equal(saved, File.ReadAllText(ConfigPath));
                Assert.Equal(0, Utility.ReadIntFromRegistry(Harness.Key, "UseClient", 1));
            }
        }

        [Fact]
        public void Statistics_ListsEveryActionAndKeepsThemAcrossStarts()
        {
            List<string> rows = new List<string>();
            Action<Form> read = form =>
            {
                rows = Harness.All(form).OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value + " " + r.Cells[2].Value).ToList();
                Harness.Ok(form);
            };
            using (Harness h = new Harness())
            {
                Harness.Set("UseClient", 0);
                // Clears the static table before the first Open, so rows from an earlier test in
                // the same process do not show.
                Restart();
                h.Open();
                Harness.Stdout(() => h.Menu("DESKTOP", "Cancel"), o => o.Contains("\n"));
                h.Dialogs(read);
                h.ToolBar("Statistics");
                Assert.Equal(new[] { "Action Canceled 127.0.0.2" }, rows);

                // With the table dropped, the same row comes back, so the action was kept beyond
                // memory.
                Restart();
                h.Dialogs(read);
                h.ToolBar("Statistics");
                Assert.Equal(new[] { "Action Canceled 127.0.0.2" }, rows);
                Restart();
                Harness.Stdout(() => h.Menu("DESKTOP", "Reboot"), o => o.Contains("\n"));
                h.Dialogs(read);
                h.ToolBar("Statistics");
                // A new action after a restart is added to the restored rows rather than replacing
                // them.
                Assert.Equal(new[] { "Action Canceled 127.0.0.2", "Reboot 127.0.0.2" }, rows);
            }
        }

        /// <summary>
        /// Forgets the table in memory, as a new start of the console does.
        /// </summary>
        static void Restart()
        {
            // Sets the static field by reflection; a renamed field makes GetField return null and
            // SetValue throw.
            typeof(ShutdownEngine).Assembly.GetType("Microsoft.HomeServer.HomeServerConsoleTab.AutoExit.HomeServerTabExtender").GetField("s_statisticsDatatable").SetValue(null, null);
        }

        [Fact]
        public void About_ShowsTheVersionAndTheVendorLink()
        {
            using (Harness h = new Harness().Open())
            {
                string text = null;
                h.Dialogs(form => { text = string.Join("|", Harness.All(form).OfType<Label>().Select(l => l.Text)); Harness.Ok(form); });
                h.ToolBar("About");
                // The About form has no message-box text, so only its caption is recorded.
                Assert.Equal("About: ", h.Seen.Single());
                // The version label is directly followed by the link label.
                Assert.Contains("Version 2.0.0.0|" + Globals.TelraRenUrl, text);
            }
        }

        /// <summary>
        /// Mono 6.8 cannot open a document or a link through the desktop (its shell execute finds
        /// xdg-open and does not start it), so the code's own error names what it opens.
        /// </summary>
        [Fact]
        public void SupportAndHelp_OpenTheVendorPageAndTheHelpFile()
        {
            using (Harness h = new Harness().Open())
            {
                h.ToolBar("Support AutoExit");
                // The console window's own Help button, which calls the tab's GetHelp.
                Harness.All(h.Window).OfType<Button>().Single(b => b.Text == "Help").PerformClick();
                Assert.Equal(new[] { "Error: There was a problem loading the web browser:Cannot find the specified file",
                    "Error: Cannot find the specified file, path '" + Path.Combine(Application.StartupPath, "aehelp.chm") + "'" }, h.Seen);
                Assert.True(File.Exists(Path.Combine(Harness.Folder, "aehelp.chm")));
            }
        }

        [Fact]
        public void FirstStart_ShowsTheDialogUntilDontShowAgainIsTicked()
        {
            using (Harness h = new Harness())
            {
                // 1 turns the first-start dialog back on after Harness turned it off.
                Harness.Set("ShowFirst20", 1);
                h.Dialogs(Harness.Ok);
                h.Open();
                // The dialog can appear after Open returns, so the test pumps until it is
                // recorded.
                Assert.True(Harness.Pump(() => h.Seen.Count == 1), "no first-start dialog");
                h.Dialogs(form => { Harness.All(form).OfType<CheckBox>().Single().Checked = true; Harness.Ok(form); });
                h.Open();
                // Ticking the box before OK writes 0.
                Assert.True(Harness.Pump(() => Utility.ReadIntFromRegistry(Harness.Key, "ShowFirst20", 1) == 0), "still shown");
                h.Open();
                // The third Open must show no DlgFirst within 1.5 s, which is the time this check
                // always takes.
                Assert.False(Harness.Pump(() => Application.OpenForms.Cast<Form>().Any(f => f is DlgFirst), 1500));
                Assert.Equal(new[] { "Welcome: ", "Welcome: " }, h.Seen);
            }
        }
    }
}
