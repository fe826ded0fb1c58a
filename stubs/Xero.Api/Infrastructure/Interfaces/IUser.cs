// Stand-in for the Xero .NET SDK and the Xero API: the user a request is made for.
namespace Xero.Api.Infrastructure.Interfaces
{
    public interface IUser
    {
        string Name { get; }
    }
}
