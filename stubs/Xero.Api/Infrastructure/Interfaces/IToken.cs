// Stand-in for the Xero .NET SDK and the Xero API: an OAuth token.
namespace Xero.Api.Infrastructure.Interfaces
{
    public interface IToken
    {
        string ConsumerKey { get; set; }

        string ConsumerSecret { get; set; }

        string TokenKey { get; set; }

        string UserId { get; set; }
    }
}
