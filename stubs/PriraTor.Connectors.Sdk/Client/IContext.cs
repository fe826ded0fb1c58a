// Stand-in for the PriraTor host SDK: the context the host hands to a connector's actions.

using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    public interface IContext : IContextBase
    {
        IFormTools FormTools { get; }

        IWin32Window OwnerWindow { get; }

        /// <summary>
        /// Replaces the host's <c>&lt;&lt;Name&gt;&gt;</c> placeholders in the text (secure ones are left as they are).
        /// </summary>
        string ReplacePlaceholders(string text);

        string ReplacePlaceholders(string text, ReplacePlaceholderOptions options);

        /// <summary>
        /// Reports an error to the user.
        /// </summary>
        void LogUserErrorMessage(string message);
    }

    public class ReplacePlaceholderOptions
    {
        public bool IncludeSecurePlaceholders { get; set; }
    }
}
