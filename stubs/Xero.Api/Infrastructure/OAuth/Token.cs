// Stand-in for the Xero .NET SDK and the Xero API: an OAuth token.
using Xero.Api.Infrastructure.Interfaces;

namespace Xero.Api.Infrastructure.OAuth
{
    public class Token : IToken
    {
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        public string TokenKey { get; set; }

        public string UserId { get; set; }
    }
}
