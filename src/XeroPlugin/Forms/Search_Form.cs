/*
 * A modal dialog builds one criteria control per search column. It turns the filled criteria into
 * a text where clause joined with "and" and passes it to the SearchHandler event, which returns
 * the objects to list. Each result row shows the display columns' values and keeps its object in
 * Tag, so OK or a double-click returns that object. The Add button, when allowed, asks
 * AddItemHandler for a new item and returns it instead. SearchColumns and DisplayColumns must be
 * filled before ShowDialog, which builds the controls from them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Xero.Client.Forms;
using PriraTor.Connectors.Xero.Library;

namespace XeroPlugin.Forms
{
    /// <summary>
    /// Searches Xero objects by the search columns and lists them by the display columns
    /// </summary>
    internal class Search_Form : Form
    {
        /// <summary>
        /// Search always passes 0 as max_results.
        /// </summary>
        public delegate List<object> SearchDelegate(string linq_where_clause, int max_results);

        /// <summary>
        /// Returning true means e.NewItem holds the created item, which the dialog then returns
        /// with OK.
        /// </summary>
        public delegate bool AddItemDelegate(AddItemEventArgs e);

        public class AddItemEventArgs : EventArgs
        {
            public IContext Context { get; set; }
            public IWin32Window Owner { get; set; }
            public XeroClient Client { get; set; }
            public object NewItem { get; set; }
        }

        private readonly FlowLayoutPanel _criteriaPanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly ListView _results = new ListView { Name = "Results", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly Label _status = new Label { Name = "Status", Dock = DockStyle.Bottom, Height = 20 };
        private readonly Button _searchButton = new Button { Name = "Search", Text = "Search" };
        private readonly Button _addButton = new Button { Name = "Add", Text = "Add" };
        private readonly Button _okButton = new Button { Name = "OK", Text = "OK" };
        private readonly Button _cancelButton = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
        /// <summary>
        /// Links each search column to its criteria control so CriteriaClause can read it back
        /// during a search.
        /// </summary>
        private readonly Dictionary<SearchFormColumn, Control> _criteria = new Dictionary<SearchFormColumn, Control>();

        private IContext _context;
        private XeroClient _client;
        /// <summary>
        /// Set only by ReturnSelectedRow or a successful AddItem; otherwise selected_value comes
        /// back null.
        /// </summary>
        private object _selectedValue;

        public Search_Form()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { _cancelButton, _okButton, _addButton, _searchButton });
            // _results comes first so that, with docking laid out from the last control back, it
            // fills what the top and bottom panels leave.
            Controls.AddRange(new Control[] { _results, _criteriaPanel, _status, buttons });

            Width = 640;
            Height = 480;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            // Enter runs a search rather than choosing a row.
            AcceptButton = _searchButton;
            CancelButton = _cancelButton;

            _searchButton.Click += (sender, e) => Search();
            _okButton.Click += (sender, e) => ReturnSelectedRow();
            _results.DoubleClick += (sender, e) => ReturnSelectedRow();
            _addButton.Click += (sender, e) => AddItem();
        }

        public SearchFormColumnCollection SearchColumns { get; } = new SearchFormColumnCollection();

        public SearchFormColumnCollection DisplayColumns { get; } = new SearchFormColumnCollection();

        public event SearchDelegate SearchHandler;

        public event AddItemDelegate AddItemHandler;

        /// <summary>
        /// Shows the dialog; search_on_open lists the search results as soon as the dialog opens
        /// </summary>
        public DialogResult ShowDialog(IContext context, ISetting form_position, XeroClient client, string title, bool allow_add_item, bool search_on_open, IWin32Window owner, out object selected_value)
        {
            _context = context;
            _client = client;
            Text = title;
            _addButton.Visible = allow_add_item;

            foreach (var column in SearchColumns)
            {
                // A Boolean column gets a three-state check box that starts indeterminate, meaning
                // no criterion; every other type gets a text box preceded by a label with the
                // header.
                var criteria_box = column.ColumnType == SearchFormColumnTypes.Boolean
                    ? (Control)new CheckBox { Text = column.Header, ThreeState = true, CheckState = CheckState.Indeterminate }
                    : new TextBox { Width = 150 };
                if (criteria_box is TextBox)
                    _criteriaPanel.Controls.Add(new Label { Text = column.Header, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });

                criteria_box.Name = column.PropertyPath;
                _criteriaPanel.Controls.Add(criteria_box);
                _criteria[column] = criteria_box;
            }

            foreach (var column in DisplayColumns)
                _results.Columns.Add(column.Header, 120);

            // Runs the first search once the dialog is visible, so the controls exist and errors
            // land in the status label.
            if (search_on_open)
                Shown += (sender, e) => Search();

            FormPosition.Restore(this, form_position);
            var result = ShowDialog(owner);
            FormPosition.Save(this, form_position);

            selected_value = _selectedValue;
            return result;
        }

        private void Search()
        {
            try
            {
                // Columns with no criterion give null and are dropped; with none filled the clause
                // is an empty string.
                var linq_where_clause = string.Join(" and ", SearchColumns.Select(i => CriteriaClause(i, _criteria[i])).Where(i => i != null));
                _context.LogDebugMessage(LogLevel.Debug, "Searching: {0}", linq_where_clause);
                var items = SearchHandler(linq_where_clause, 0);

                // Cleared only after the handler returns, so a failed search keeps the previous
                // rows.
                _results.Items.Clear();
                foreach (var item in items)
                {
                    // One string per display column, in the same order as the headers added in
                    // ShowDialog.
                    var values = DisplayColumns.Select(i => XeroUtility.GetObjectPropertyValueString(_context, item, i.PropertyPath)).ToArray();
                    _results.Items.Add(new ListViewItem(values) { Tag = item });
                }

                _status.Text = $"{items.Count} item(s) found";
            }
            catch (Exception ex)
            {
                _context.LogException(LogLevel.Error, ex, false);
                _status.Text = "Search failed - " + ex.Message;
            }
        }

        /// <summary>
        /// Text contains the criteria (any case), numbers and booleans equal it, dates fall on that day
        /// </summary>
        private static string CriteriaClause(SearchFormColumn column, Control criteria_box)
        {
            var path = column.PropertyPath;
            if (criteria_box is CheckBox check_box)
                return check_box.CheckState == CheckState.Indeterminate ? null : $"{path} == {(check_box.Checked ? "true" : "false")}";

            var text = criteria_box.Text.Trim();
            // An empty box adds no condition.
            if (text.Length == 0)
                return null;

            switch (column.ColumnType)
            {
                case SearchFormColumnTypes.Decimal:
                case SearchFormColumnTypes.Integer:
                    // Parsed in the user's culture and written in invariant culture, so "1,5"
                    // under a comma-decimal culture becomes "== 1.5"; text that is not a number
                    // throws, and Search reports it in the status label.
                    return $"{path} == {decimal.Parse(text, CultureInfo.CurrentCulture).ToString(CultureInfo.InvariantCulture)}";
                case SearchFormColumnTypes.Date:
                    var day = DateTime.Parse(text, CultureInfo.CurrentCulture).Date;
                    var next_day = day.AddDays(1);
                    // A half-open one-day range with the time dropped; the last day of a year
                    // gives an upper bound on the first day of the next, because AddDays carries
                    // month and year over.
                    return $"{path} >= DateTime({day.Year}, {day.Month}, {day.Day}) and {path} < DateTime({next_day.Year}, {next_day.Month}, {next_day.Day})";
                default:
                    // every object along the path must be there before its text is compared
                    var parts = path.Split('.');
                    // For "Contact.Name" this yields "Contact != null" and "Contact.Name != null".
                    var not_null = Enumerable.Range(1, parts.Length).Select(i => string.Join(".", parts.Take(i)) + " != null");
                    // Lower-casing both sides makes the match case-insensitive; backslashes are
                    // doubled before quotes are escaped, so a quote's escaping backslash is not
                    // doubled again: ab"c becomes "ab\"c".
                    var literal = "\"" + text.ToLowerInvariant().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                    // E.g. (Contact != null and Contact.Name != null and
                    // Contact.Name.ToLower().Contains("ab")).
                    return "(" + string.Join(" and ", not_null) + $" and {path}.ToLower().Contains({literal}))";
            }
        }

        private void ReturnSelectedRow()
        {
            // With no row selected the dialog stays open.
            if (_results.SelectedItems.Count == 0)
                return;

            _selectedValue = _results.SelectedItems[0].Tag;
            DialogResult = DialogResult.OK;
        }

        private void AddItem()
        {
            var e = new AddItemEventArgs { Context = _context, Owner = this, Client = _client };
            // With no handler, or a false result, the dialog stays open.
            if (AddItemHandler != null && AddItemHandler(e))
            {
                _selectedValue = e.NewItem;
                DialogResult = DialogResult.OK;
            }
        }
    }
}
