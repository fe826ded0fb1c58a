/*
 * Groups the user agent, consumer, signing certificate and API client of one connection with a new
 * cache, so the connector can compare these values to decide whether to reuse the session. Dispose
 * only clears the cache.
 */
using System;

using PriraTor.Connectors.Sdk.Cache;
using PriraTor.Connectors.Xero.Library.OAuth;
using Xero.Api.Core;
using Xero.Api.Infrastructure.OAuth;

namespace PriraTor.Connectors.Xero.Library
{
  internal class XeroSession : IDisposable
  {
    public XeroSession(string user_agent, Consumer consumer, SigningCertificate certificate, PrivateApplication api)
    {
      this.UserAgent = user_agent;
      this.Consumer = consumer;
      this.Certificate = certificate;
      this.Api = api;
      this.CacheManager = new CacheManager();
    }

    public string UserAgent { get; }

    public Consumer Consumer { get; }

    public SigningCertificate Certificate { get; }

    public XeroCoreApi Api { get; }

    public CacheManager CacheManager { get; }

    public void Dispose()
    {
      if(this.CacheManager != null)
        this.CacheManager.Clear();
    }
  }
}
