// Stand-in for the Xero .NET SDK and the Xero API: a store of OAuth tokens by user id.
namespace Xero.Api.Infrastructure.Interfaces
{
    public interface ITokenStore
    {
        IToken Find(string user);

        void Add(IToken token);

        void Delete(IToken token);
    }
}
