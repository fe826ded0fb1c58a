// Stand-in for the PriraTor host SDK: sequence helpers.

using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Sdk.Common
{
    public static class EnumerableUtil
    {
        /// <summary>
        /// The sequence, or an empty one when it is null.
        /// </summary>
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }
    }
}
