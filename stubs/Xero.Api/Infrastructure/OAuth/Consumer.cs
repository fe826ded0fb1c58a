// Stand-in for the Xero .NET SDK and the Xero API: the application's consumer key and secret.
using Xero.Api.Infrastructure.Interfaces;

namespace Xero.Api.Infrastructure.OAuth
{
    public class Consumer : IConsumer
    {
        public Consumer(string consumer_key, string consumer_secret)
        {
            ConsumerKey = consumer_key;
            ConsumerSecret = consumer_secret;
        }

        public string ConsumerKey { get; }

        public string ConsumerSecret { get; }
    }
}
