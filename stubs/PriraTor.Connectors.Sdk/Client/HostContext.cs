// Stand-in for the PriraTor host SDK: a host-side context that logs to a writer, collects user errors and replaces placeholders.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    /// <summary>
    /// Keeps placeholder values in two case-insensitive dictionaries that the caller fills, and
    /// leaves an unknown &lt;&lt;Name&gt;&gt; as it stands. Each user error is recorded in
    /// UserErrorMessages and also logged. Log lines are written as "[level] text" to standard error
    /// unless Log is replaced. Only FormTools uses the constructor's reader and writer.
    /// </summary>
    public class HostContext : IContext
    {
        private static readonly Regex PlaceholderRegex = new Regex("<<([^<>]+)>>");

        /// <summary>
        /// Creates a context whose FormTools print their choices to the output and read the user's pick from the input.
        /// </summary>
        public HostContext(TextReader input, TextWriter output)
        {
            Placeholders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            SecurePlaceholders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            UserErrorMessages = new List<string>();
            Log = Console.Error;
            FormTools = new ConsoleFormTools(input, output);
        }

        /// <summary>
        /// Values of the <c>&lt;&lt;Name&gt;&gt;</c> placeholders.
        /// </summary>
        public Dictionary<string, string> Placeholders { get; }

        /// <summary>
        /// Values of the placeholders replaced only when IncludeSecurePlaceholders is asked for.
        /// </summary>
        public Dictionary<string, string> SecurePlaceholders { get; }

        public List<string> UserErrorMessages { get; }

        public TextWriter Log { get; set; }

        public IFormTools FormTools { get; }

        public IWin32Window OwnerWindow { get; set; }

        public string ReplacePlaceholders(string text)
        {
            return ReplacePlaceholders(text, new ReplacePlaceholderOptions());
        }

        public string ReplacePlaceholders(string text, ReplacePlaceholderOptions options)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var include_secure = options != null && options.IncludeSecurePlaceholders;
            return PlaceholderRegex.Replace(text, match =>
            {
                var name = match.Groups[1].Value;
                string value;
                if (Placeholders.TryGetValue(name, out value))
                {
                    return value;
                }

                if (include_secure && SecurePlaceholders.TryGetValue(name, out value))
                {
                    return value;
                }

                return match.Value;
            });
        }

        public void LogUserErrorMessage(string message)
        {
            UserErrorMessages.Add(message);
            WriteLog(LogLevel.Error, "User error: " + message);
        }

        public void LogDebugMessage(LogLevel level, string message, params object[] args)
        {
            var text = (args != null && args.Length > 0) ? string.Format(CultureInfo.InvariantCulture, message, args) : message;
            WriteLog(level, text);
        }

        public void LogDebugMessage(string message)
        {
            WriteLog(LogLevel.Debug, message);
        }

        public void LogException(LogLevel level, Exception exception, bool show_stack_trace = true)
        {
            WriteLog(level, show_stack_trace ? exception.ToString() : exception.GetType().FullName + ": " + exception.Message);
        }

        private void WriteLog(LogLevel level, string text)
        {
            Log.WriteLine("[" + level + "] " + text);
        }
    }
}
