// Stand-in for the Xero .NET SDK and the Xero API: the application's OAuth consumer.
namespace Xero.Api.Infrastructure.Interfaces
{
    public interface IConsumer
    {
        string ConsumerKey { get; }

        string ConsumerSecret { get; }
    }
}
