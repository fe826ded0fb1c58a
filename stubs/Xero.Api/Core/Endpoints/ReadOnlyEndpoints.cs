// Stand-in for the Xero .NET SDK and the Xero API: the endpoints the connector only reads (Accounts, Items, Currencies, TaxRates, TrackingCategories).
using System.Collections.Generic;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Request;

namespace Xero.Api.Core.Endpoints
{
    /// <summary>
    /// Only reads are offered here, while the Xero API also creates accounts, items, currencies,
    /// tax rates and tracking categories.
    /// </summary>
    public class AccountsEndpoint : XeroReadEndpoint<AccountsEndpoint, Account>
    {
        internal AccountsEndpoint(OrganisationClient client)
            : base(client, "Accounts")
        {
        }

        private protected override List<Account> Records(Organisation organisation)
        {
            return organisation.Accounts;
        }
    }

    public class ItemsEndpoint : XeroReadEndpoint<ItemsEndpoint, Item>
    {
        internal ItemsEndpoint(OrganisationClient client)
            : base(client, "Items")
        {
        }

        private protected override List<Item> Records(Organisation organisation)
        {
            return organisation.Items;
        }
    }

    public class CurrenciesEndpoint : XeroReadEndpoint<CurrenciesEndpoint, Currency>
    {
        internal CurrenciesEndpoint(OrganisationClient client)
            : base(client, "Currencies")
        {
        }

        private protected override List<Currency> Records(Organisation organisation)
        {
            return organisation.Currencies;
        }
    }

    public class TaxRatesEndpoint : XeroReadEndpoint<TaxRatesEndpoint, TaxRate>
    {
        internal TaxRatesEndpoint(OrganisationClient client)
            : base(client, "TaxRates")
        {
        }

        private protected override List<TaxRate> Records(Organisation organisation)
        {
            return organisation.TaxRates;
        }
    }

    public class TrackingCategoriesEndpoint : XeroReadEndpoint<TrackingCategoriesEndpoint, TrackingCategory>
    {
        internal TrackingCategoriesEndpoint(OrganisationClient client)
            : base(client, "TrackingCategories")
        {
        }

        private protected override List<TrackingCategory> Records(Organisation organisation)
        {
            return organisation.TrackingCategories;
        }
    }
}
