// Stand-in for the PriraTor host SDK: host-side FormTools that print the numbered choices and read the pick from a reader.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PriraTor.Connectors.Sdk.Client
{
    /// <summary>
    /// All three list pickers go through Choose, which prints the title, texts and numbered items
    /// to the writer and parses one line from the reader instead of showing a form. The owner
    /// window and the current value, indexes or items are ignored. A blank line, a bad or
    /// out-of-range number, or several numbers when only one is allowed all cancel, and on cancel
    /// the single-value overload hands back the current value.
    /// </summary>
    public class ConsoleFormTools : IFormTools
    {
        private readonly TextReader _input;
        private readonly TextWriter _output;

        public ConsoleFormTools(TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
        }

        public ActionResult ShowChooseFromListForm(string title, string description, IEnumerable<string> items, string current_value,
            out string selected_value, string help_text = null, IWin32Window owner = null)
        {
            var item_list = items.ToList();
            selected_value = current_value;
            if (!Choose(title, description, help_text, item_list, false, out List<int> indexes))
            {
                return ActionResult.Cancel;
            }

            selected_value = item_list[indexes[0]];
            return ActionResult.Success;
        }

        public ActionResult ShowChooseFromListForm(string title, string description, IEnumerable<string> items, IEnumerable<int> current_indexes,
            bool allow_multiple, out IEnumerable<int> selected_indexes, string help_text = null, IWin32Window owner = null)
        {
            var item_list = items.ToList();
            selected_indexes = Enumerable.Empty<int>();
            if (!Choose(title, description, help_text, item_list, allow_multiple, out List<int> indexes))
            {
                return ActionResult.Cancel;
            }

            selected_indexes = indexes;
            return ActionResult.Success;
        }

        public ActionResult ShowChooseFromListForm(string title, string description, IEnumerable<string> items, IEnumerable<string> current_items,
            bool allow_multiple, out IEnumerable<string> selected_items, string help_text, IWin32Window owner)
        {
            var item_list = items.ToList();
            selected_items = Enumerable.Empty<string>();
            if (!Choose(title, description, help_text, item_list, allow_multiple, out List<int> indexes))
            {
                return ActionResult.Cancel;
            }

            selected_items = indexes.Select(i => item_list[i]).ToList();
            return ActionResult.Success;
        }

        /// <summary>
        /// Prints the choices numbered from 1 and reads one line; gives the zero-based indexes picked, or false when cancelled.
        /// </summary>
        private bool Choose(string title, string description, string help_text, List<string> items, bool allow_multiple, out List<int> indexes)
        {
            indexes = new List<int>();

            _output.WriteLine(title);
            if (!string.IsNullOrEmpty(description))
            {
                _output.WriteLine(description);
            }

            if (!string.IsNullOrEmpty(help_text))
            {
                _output.WriteLine(help_text);
            }

            for (var i = 0; i < items.Count; i++)
            {
                _output.WriteLine("  " + (i + 1) + ". " + items[i]);
            }

            _output.WriteLine(allow_multiple ? "Enter the numbers of your choices (empty to cancel):" : "Enter the number of your choice (empty to cancel):");
            _output.Flush();

            var line = _input.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            var parts = line.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1 && !allow_multiple)
            {
                _output.WriteLine("Cancelled: only one choice is allowed.");
                return false;
            }

            foreach (var part in parts)
            {
                int number;
                if (!int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || number < 1 || number > items.Count)
                {
                    _output.WriteLine("Cancelled: '" + part + "' is not a number from 1 to " + items.Count + ".");
                    indexes.Clear();
                    return false;
                }

                indexes.Add(number - 1);
            }

            return true;
        }
    }
}
