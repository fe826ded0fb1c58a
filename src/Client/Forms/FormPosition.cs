/*
 * Restore is called before a dialog is shown, because it sets StartPosition to Manual, and Save
 * after it closes; both use invariant culture, so the text reads back the same under any locale.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Xero.Client.Forms
{
    /// <summary>
    /// Keeps a form's position and size in a setting as "x,y,width,height"
    /// </summary>
    internal static class FormPosition
    {
        internal static void Restore(Form form, ISetting form_position)
        {
            var bounds = (form_position?.Value ?? "").Split(',');
            // A null setting, an empty value or anything but four integers leaves the form's own
            // position and size; "10,20,300,200" gives a 300 by 200 form at 10,20.
            if (bounds.Length == 4 && bounds.All(i => int.TryParse(i, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)))
            {
                var values = bounds.Select(i => int.Parse(i, CultureInfo.InvariantCulture)).ToArray();
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(values[0], values[1], values[2], values[3]);
            }
        }

        internal static void Save(Form form, ISetting form_position)
        {
            if (form_position != null)
            {
                // A maximised or minimised form saves its normal-state bounds, so it reopens at
                // the size it had before.
                var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                form_position.Value = string.Join(",", new[] { bounds.X, bounds.Y, bounds.Width, bounds.Height }.Select(i => i.ToString(CultureInfo.InvariantCulture)));
            }
        }
    }
}
