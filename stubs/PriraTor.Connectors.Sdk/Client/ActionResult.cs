// Stand-in for the PriraTor host SDK: the result of a connector action.

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ActionResult
    {
        // Done; the three names are one value.
        Success = 0,
        Sucess = 0,
        OK = 0,

        // Failed.
        Error = 1,
        Failure = 2,
        ConnectorError = 3,

        // Cancelled by the user.
        Cancel = 4,

        // Nothing to do.
        NotAvailable = 5,
        NotSupported = 6,
        NoValue = 7,
        None = 8,
        Unhandled = 9
    }
}
