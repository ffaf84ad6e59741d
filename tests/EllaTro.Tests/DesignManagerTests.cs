using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EllaTro.Core.Classes;
using EllaTro.Core.Forms;
using Xunit;

namespace EllaTro.Tests
{
    /// <summary>
    /// The design manager as EllaTroMain.Print opens it, driven through its own controls; each
    /// message box it shows is answered and its caption noted.
    /// </summary>
    public class DesignManagerTests
    {
        private readonly PrintDesignRepository repository = new PrintDesignRepository(null);
        private readonly List<string> captions = new List<string>();
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private FrmPrintDesignManager form;

        private T Control<T>(string name)
        {
            // Controls are private fields read by reflection, so the names must match the form's
            // field names.
            return (T)typeof(FrmPrintDesignManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private void Answering(DialogResult answer, Action action)
        {
            int asked = 0;
            // This timer ticks on the UI thread, and it keeps ticking while a message box runs its
            // own message loop. That lets it answer boxes the action opens.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Only modal forms other than the manager are answered. The answered set makes
                    // sure each one is handled once.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Modal && answered.Add(f)).ToList())
                    {
                        captions.Add(box.Text);
                        // A prompt repeated within one action gets No, so it ends instead of asking again.
                        box.DialogResult = asked++ == 0 ? answer : DialogResult.No;
                    }
                };
                timer.Start();
                action();
                // Pumps messages so pending ticks and deferred events run before the test checks
                // state.
                for (int i = 0; i < 10; i++)
                    Application.DoEvents();
            }
        }

        [Fact]
        public void A_saved_later_row_stays_shown_and_a_cancelled_switch_keeps_the_edits()
        {
            TestEnvironment.Reset();
            repository.Save(TestEnvironment.Design("ETIKET", "A", "SELECT 1"));
            repository.Save(TestEnvironment.Design("ETIKET", "B", "SELECT 2"));
            form = new FrmPrintDesignManager();
            form.SetBelgeTipi("ETIKET");
            form.Show();
            Application.DoEvents();
            var grid = Control<DataGridView>("dgvDesigns");
            var sql = Control<TextBox>("txtSql");
            // Selects the second row, design B.
            grid.CurrentCell = grid.Rows[1].Cells[0];

            sql.Text = "SELECT 3";
            // Saving shows one "Bilgi" box and keeps B selected after the grid reloads.
            Answering(DialogResult.OK, () => Control<Button>("btnKaydet").PerformClick());
            Assert.Equal(new[] { "Bilgi" }, captions);
            Assert.Equal("SELECT 3", repository.GetDesigns("ETIKET").Single(d => d.DesignName == "B").SqlText);
            Assert.Equal("B", Control<TextBox>("txtDesignName").Text);

            sql.Text = "SELECT 4";
            // Leaving a row with unsaved edits asks under "Tasarım". Cancel keeps row B and the
            // typed SQL.
            Answering(DialogResult.Cancel, () => grid.CurrentCell = grid.Rows[0].Cells[0]);
            Assert.Equal(new[] { "Bilgi", "Tasarım" }, captions);
            Assert.Equal("B", ((PrintDesign)grid.CurrentRow.DataBoundItem).DesignName);
            Assert.Equal("B", Control<TextBox>("txtDesignName").Text);
            Assert.Equal("SELECT 4", sql.Text);

            // Under Mono disposing the grid raises SelectionChanged, which asks about the kept edits.
            Answering(DialogResult.No, form.Dispose);
        }
    }
}
