/*
 * Reads every page of a Xero endpoint that has Page(int) and Find() methods, binding both by name
 * through delegates so any endpoint type can be used. ReadAll requests pages 1, 2, 3 and so on in
 * order, spacing the requests roughly a second apart. It stops when a page is not full or when the
 * requested maximum has been reached. Each instance remembers only its own last request time, so
 * the spacing holds only across calls on the same reader.
 */
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PriraTor.Connectors.Xero.Library
{
  public class EndpointPageReader<EndpointType, ResultType>
  {
    const int PAGE_SIZE = 100;
    const int MAX_REQUESTS_PER_SECOND = 1;

    delegate EndpointType SetPageDelegate(int page_number);
    delegate IEnumerable<ResultType> FindDelegate();

    private readonly IContextBase _context;
    private readonly EndpointType _readEndpoint;
    private readonly SetPageDelegate _setPageDelegate;
    private readonly FindDelegate _findDelegate;

    private DateTime? _lastRequestTime = null;

    public EndpointPageReader(IContextBase context, EndpointType read_endpoint)
    {
      try
      {
        _context = context;
        _readEndpoint = read_endpoint;
        // CreateDelegate throws if the endpoint has no Page or Find method with a matching
        // signature; the catch logs the error and rethrows it as a general exception.
        _setPageDelegate = (SetPageDelegate)Delegate.CreateDelegate(typeof(SetPageDelegate), read_endpoint, "Page");
        _findDelegate = (FindDelegate)Delegate.CreateDelegate(typeof(FindDelegate), read_endpoint, "Find");
      }
      catch (Exception ex)
      {
        context.LogException(LogLevel.Error, ex, false);
        throw new Exception("Endpoint does not support paging");
      }        
    }

    private IEnumerable<ResultType> ReadPageWithRateLimit(int page_number)
    {
      // thread sleep if rate limit is reached based on the last request
      if(_lastRequestTime.HasValue)
      {
        // For example, 300 ms after the last request the reader sleeps 700 ms; after 900 ms it
        // sleeps max(100, 200) = 200 ms, so any sleep is at least 200 ms.
        var time_since_last = DateTime.Now - _lastRequestTime.Value;
        // minimum time in milliseconds between requests
        var ms_between_requests = 1000.0 / MAX_REQUESTS_PER_SECOND;
        if(time_since_last.TotalSeconds < 1.0)
          Thread.Sleep((int)Math.Max(ms_between_requests - time_since_last.TotalMilliseconds, 200));
      }

      // Page must be set before Find is called on the same endpoint object; the value Page returns
      // is discarded.
      _setPageDelegate(page_number);
      _lastRequestTime = DateTime.Now;

      this._context.LogDebugMessage(LogLevel.Trace, "Getting page {0} results", page_number);
      return _findDelegate();
    }

    public List<ResultType> ReadAll(int max_results)
    {
      var results = new List<ResultType>();
      var get_more_pages = false;

      // Get the first page, then keep doing until the page size is less than the maximum page size which means we have retrieved everything      
      int page_number;
      // Page 1 is always read; each later page is read only if the previous pass set
      // get_more_pages.
      for (page_number = 1; (page_number == 1 || get_more_pages); page_number++)
      {        
        get_more_pages = false;
        var page_results = this.ReadPageWithRateLimit(page_number);
        if (page_results != null && page_results.Count() > 0)
        {
          results.AddRange(page_results);
          // A full page means more results may follow, while an empty or short page ends the loop.
          // For example, with max_results 150: page 1 gives 100 (100 < 150, continue), page 2
          // gives 100 (200, stop), and the list is trimmed to 150.
          if (page_results.Count() % PAGE_SIZE == 0)
          {
            // A max_results of zero or less means no limit.
            get_more_pages = max_results <= 0 || results.Count < max_results;
          }
        }
      }

      // Remove any extra results if we have more than the required number of max results
      if (max_results > 0 && results.Count > max_results)
        results = results.Take(max_results).ToList();

      this._context.LogDebugMessage(LogLevel.Trace, "No more pages to read");
      // The loop increments once more after the last page it reads, so one is subtracted here.
      this._context.LogDebugMessage(LogLevel.Trace, "Total pages = {0}", page_number - 1);
      return results;
    }
  }

}
