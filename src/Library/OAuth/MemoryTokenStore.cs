/*
 * Keeps OAuth tokens in an in-memory dictionary keyed by user id. Find returns null for a blank or
 * unknown id, Add replaces any token with the same id, and Delete ignores ids it does not hold.
 */
using System.Collections.Generic;

using Xero.Api.Infrastructure.Interfaces;

namespace PriraTor.Connectors.Xero.Library.OAuth
{
  public class MemoryTokenStore : ITokenStore
  {
    private readonly IDictionary<string, IToken> _tokens = new Dictionary<string, IToken>();

    public IToken Find(string userId)
    {
      if (string.IsNullOrWhiteSpace(userId))
        return null;

      IToken value;
      _tokens.TryGetValue(userId, out value);
      return value;
    }

    public void Add(IToken token)
    {
      _tokens[token.UserId] = token;
    }

    public void Delete(IToken token)
    {
      if (_tokens.ContainsKey(token.UserId))
        _tokens.Remove(token.UserId);
    }
  }
}
