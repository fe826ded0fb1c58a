// Stand-in for the PriraTor host SDK: the dialogs the host shows on a connector's behalf.

using System.Collections.Generic;
using System.Windows.Forms;

namespace PriraTor.Connectors.Sdk.Client
{
    public interface IFormTools
    {
        /// <summary>
        /// Lets the user pick one of the items; on cancel the selected value is the current value.
        /// </summary>
        ActionResult ShowChooseFromListForm(string title, string description, IEnumerable<string> items, string current_value,
            out string selected_value, string help_text = null, IWin32Window owner = null);

        /// <summary>
        /// Lets the user pick one item (or several when allowed); gives the zero-based indexes picked.
        /// </summary>
        ActionResult ShowChooseFromListForm(string title, string description, IEnumerable<string> items, IEnumerable<int> current_indexes,
            bool allow_multiple, out IEnumerable<int> selected_indexes, string help_text = null, IWin32Window owner = null);

        /// <summary>
        /// Lets the user pick one item (or several when allowed); gives the items picked.
        /// </summary>
        ActionResult ShowChooseFromListForm(string title, string description, IEnumerable<string> items, IEnumerable<string> current_items,
            bool allow_multiple, out IEnumerable<string> selected_items, string help_text, IWin32Window owner);
    }
}
