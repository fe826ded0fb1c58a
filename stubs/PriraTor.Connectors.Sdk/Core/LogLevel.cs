// Stand-in for the PriraTor host SDK: the levels of the host's debug log.

namespace PriraTor.Connectors.Sdk.Core
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Information,
        Warning,
        Warn,
        Error,
        ErrorDetailed
    }
}
