/*
 * Drives the connector's contact browse dialog through its Windows Forms UI. Browse opens the
 * dialog through a Host and starts a timer that ticks every 100 ms. Each tick runs the current
 * scripted step. A step built by Step acts on the newest open, visible form of its type, and it
 * returns true only when its work is done; otherwise the same step is tried again on the next
 * tick. Click posts the button press through the message loop. After the dialog returns, Browse
 * checks that every step ran and can then inspect the stored organisation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using Xunit;
using XeroPlugin.Forms;

namespace PriraTor.Connectors.Xero.Tests
{
    public class BrowseDialogTests
    {
        [Fact]
        public void BrowseDialogReturnsChosenRow()
        {
            var display_values = new List<string>();
            var hidden_values = new List<string>();
            var result = Browse(display_values, hidden_values, null,
                Step<Search_Form>(form =>
                {
                    Find<TextBox>(form, "Name").Text = "RI";
                    return Click(form, "Search");
                }),
                Step<Search_Form>(form =>
                {
                    // Until both matches are listed, this step returns false and is retried on a
                    // later tick. Then the first row is selected and OK is pressed.
                    var results = Find<ListView>(form, "Results");
                    // any case: Pinnacle Print Supplies and Ridgeway University
                    if (results.Items.Count != 2)
                        return false;

                    results.Items[0].Selected = true;
                    return Click(form, "OK");
                }));

            Assert.Equal(ActionResult.OK, result);
            // The selected row is turned into values by the formats set in Browse: {Name} gives
            // the display value and {ContactID} gives the hidden value.
            Assert.Equal(new[] { "Pinnacle Print Supplies" }, display_values);
            Assert.Equal(new[] { "0e6e932f-ab7a-46be-a698-3c409504dae7" }, hidden_values);
        }

        [Fact]
        public void BrowseDialogAddsNewContact()
        {
            var display_values = new List<string>();
            var hidden_values = new List<string>();
            var refusal = "";
            // This check runs only after the dialog has closed. It reads the organisation file and
            // compares the saved contact's ContactID with the hidden value the dialog returned.
            var result = Browse(display_values, hidden_values, host =>
                {
                    var contact = host.Record("Contacts", "Name", "Harbour Cafe");
                    Assert.Equal(new[] { (string)contact["ContactID"] }, hidden_values);
                    Assert.Equal("cafe@harbour.example.com|11 222 333 444", contact["EmailAddress"] + "|" + contact["TaxNumber"]);
                },
                Step<Search_Form>(form => Click(form, "Add")),
                Step<Contact_Form>(form =>
                {
                    // The first save uses a name that another contact already holds. The save is
                    // refused, and the contact form stays open with the refusal shown in Status.
                    Find<TextBox>(form, "Name").Text = "Bayside Club";
                    return Click(form, "Save");
                }),
                Step<Contact_Form>(form =>
                {
                    // An empty Status means the refusal has not appeared yet, so the step waits.
                    // Once text appears, it is kept for the assertion after the dialog closes.
                    refusal = Find<Label>(form, "Status").Text;
                    if (refusal.Length == 0)
                        return false;

                    Find<TextBox>(form, "Name").Text = "Harbour Cafe";
                    Find<TextBox>(form, "EmailAddress").Text = "cafe@harbour.example.com";
                    Find<TextBox>(form, "TaxNumber").Text = "11 222 333 444";
                    return Click(form, "Save");
                }));

            Assert.Equal(ActionResult.OK, result);
            Assert.Contains("Bayside Club is already assigned to another contact", refusal);
            Assert.Equal(new[] { "Harbour Cafe" }, display_values);
        }

        [Fact]
        public void BrowseDialogCancelReturnsCancel()
        {
            var display_values = new List<string>();
            // Pressing Cancel on the search form ends the dialog with Cancel and adds no display
            // value.
            var result = Browse(display_values, new List<string>(), null, Step<Search_Form>(form => Click(form, "Cancel")));

            Assert.Equal(ActionResult.Cancel, result);
            Assert.Empty(display_values);
        }

        /// <summary>
        /// Opens the contact browse dialog and runs each step on its open form, one step per timer tick until the step says it is done
        /// </summary>
        private static ActionResult Browse(List<string> display_values, List<string> hidden_values, Action<Host> check_organisation, params Func<bool>[] steps)
        {
            // The timer is a Windows Forms timer, so its Tick runs on the UI thread inside the
            // modal loop of ShowBrowseDialog. The Host is disposed even when an assertion fails.
            using (var host = new Host())
            using (var timer = new Timer { Interval = 100 })
            {
                var step = 0;
                var ticks = 0;
                timer.Tick += (sender, e) =>
                {
                    // Only the current step runs on each tick. Once every step has returned true,
                    // later ticks do nothing but count toward the timeout.
                    if (step < steps.Length && steps[step]())
                        step++;

                    // a form left open would hang the test: close it after 30 s and let the asserts fail
                    if (++ticks > 300)
                        Application.OpenForms.Cast<Form>().ToList().ForEach(i => i.Close());
                };
                timer.Start();
                var kfi = host.Create<IKfiBrowse>(null, out var settings, "BrowseMode=Select Contact", "DisplayValueFormat={Name}", "HiddenValueFormat={ContactID}");

                var result = kfi.ShowBrowseDialog(host.Context, host.Connection, settings, display_values, hidden_values);

                timer.Stop();
                // This fails when the dialog closed before all steps finished, for example when
                // the 300-tick timeout (300 × 100 ms = 30 s) closed it.
                Assert.Equal(steps.Length, step);
                check_organisation?.Invoke(host);
                return result;
            }
        }

        private static Func<bool> Step<T>(Func<T, bool> step) where T : Form
        {
            return () =>
            {
                // The last matching entry of Application.OpenForms is used, so a Contact_Form
                // opened from the search form is found above it.
                var form = Application.OpenForms.OfType<T>().LastOrDefault();
                // When no such form is open yet, or it is not yet visible, the step is not run and
                // reports not done.
                return form != null && form.Visible && step(form);
            };
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches the whole control tree. Single throws unless exactly one control has this
            // name and type.
            return form.Controls.Find(name, true).OfType<T>().Single();
        }

        /// <summary>
        /// Clicks from the message loop, so that a dialog the click opens does not block the timer
        /// </summary>
        private static bool Click(Form form, string button)
        {
            // The click is queued, and true is returned at once, so the step counts as done before
            // the click runs.
            form.BeginInvoke((Action)Find<Button>(form, button).PerformClick);
            return true;
        }
    }
}
