// Stand-in for the PriraTor host SDK: the logging part of the context the host hands to a connector.

using System;

namespace PriraTor.Connectors.Sdk.Core
{
    public interface IContextBase
    {
        /// <summary>
        /// Writes a message to the host's debug log; the message is formatted with the arguments only when arguments are given.
        /// </summary>
        void LogDebugMessage(LogLevel level, string message, params object[] args);

        /// <summary>
        /// Writes a message to the host's debug log at debug level.
        /// </summary>
        void LogDebugMessage(string message);

        void LogException(LogLevel level, Exception exception, bool show_stack_trace = true);
    }
}
