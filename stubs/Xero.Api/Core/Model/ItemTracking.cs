// Stand-in for the Xero .NET SDK and the Xero API: the tracking of a line (category and option pairs).
using System.Collections.Generic;

namespace Xero.Api.Core.Model
{
    public class ItemTracking : List<ItemTrackingCategory>
    {
    }
}
