/*
 * A modal dialog collects a name, email address and tax number, sends them to the XeroClient as a
 * new Contact, and hands back what CreateContact returns. ShowDialog stores the client, restores
 * the saved position, shows the form and saves the position afterwards. The Save button's handler
 * makes the create call. Success sets DialogResult to OK, which closes the dialog; a failure shows
 * the exception message in the status label and keeps the dialog open.
 */
using System;
using System.Windows.Forms;

using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Xero.Client.Forms;
using PriraTor.Connectors.Xero.Library;
using Xero.Api.Core.Model;

namespace XeroPlugin.Forms
{
    /// <summary>
    /// Creates a new contact in Xero
    /// </summary>
    internal class Contact_Form : Form
    {
        private readonly TextBox _name = new TextBox { Name = "Name", Dock = DockStyle.Fill };
        private readonly TextBox _emailAddress = new TextBox { Name = "EmailAddress", Dock = DockStyle.Fill };
        private readonly TextBox _taxNumber = new TextBox { Name = "TaxNumber", Dock = DockStyle.Fill };
        private readonly Label _status = new Label { Name = "Status", Dock = DockStyle.Fill, ForeColor = System.Drawing.Color.DarkRed };
        /// <summary>
        /// Save has no DialogResult of its own, so clicking it closes the form only when Save()
        /// sets OK.
        /// </summary>
        private readonly Button _saveButton = new Button { Name = "Save", Text = "Save" };
        /// <summary>
        /// Cancel closes the dialog through its DialogResult alone, with no handler.
        /// </summary>
        private readonly Button _cancelButton = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        private XeroClient _client;
        /// <summary>
        /// Stays null unless a create succeeded, so a cancelled dialog gives null through
        /// new_contact.
        /// </summary>
        private Contact _newContact;

        public Contact_Form()
        {
            // Four rows, three labelled inputs and a status row spanning both columns; labels get
            // a fixed 100 pixels and inputs take the rest.
            var fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4 };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            fields.Controls.Add(new Label { Text = "Name", AutoSize = true }, 0, 0);
            fields.Controls.Add(_name, 1, 0);
            fields.Controls.Add(new Label { Text = "Email Address", AutoSize = true }, 0, 1);
            fields.Controls.Add(_emailAddress, 1, 1);
            fields.Controls.Add(new Label { Text = "Tax Number", AutoSize = true }, 0, 2);
            fields.Controls.Add(_taxNumber, 1, 2);
            fields.Controls.Add(_status, 0, 3);
            fields.SetColumnSpan(_status, 2);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow, Cancel, added first, sits at the far right and Save to its
            // left.
            buttons.Controls.AddRange(new Control[] { _cancelButton, _saveButton });
            Controls.AddRange(new Control[] { fields, buttons });

            Text = "New Contact";
            Width = 420;
            Height = 220;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            // Enter runs Save and Escape cancels.
            AcceptButton = _saveButton;
            CancelButton = _cancelButton;

            _saveButton.Click += (sender, e) => Save();
        }

        public DialogResult ShowDialog(IContext context, ISetting form_position, IWin32Window owner, XeroClient client, out Contact new_contact)
        {
            // Must be set before the dialog is shown, because the Save handler calls it.
            _client = client;

            FormPosition.Restore(this, form_position);
            var result = ShowDialog(owner);
            FormPosition.Save(this, form_position);

            new_contact = _newContact;
            return result;
        }

        private void Save()
        {
            try
            {
                // Each field is trimmed; a blank box is sent as an empty string.
                _newContact = _client.CreateContact(new Contact { Name = _name.Text.Trim(), EmailAddress = _emailAddress.Text.Trim(), TaxNumber = _taxNumber.Text.Trim() });
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // CreateContact has logged it; the form stays open so the entry can be corrected
                _status.Text = ex.Message;
            }
        }
    }
}
