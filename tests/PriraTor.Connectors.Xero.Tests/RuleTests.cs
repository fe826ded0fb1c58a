/*
 * Tests the connector's rules. These include the name tables that map Xero names to SDK enums,
 * property lookup by Xero names and paths, query matches with and without the cache, paged reads,
 * how a KFI lookup applies its result type, fallback and existing-value settings, display formats,
 * and the in-memory token store. Most tests use a Host over a fresh demo organisation; the
 * property and token store tests run without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Xero.Client;
using PriraTor.Connectors.Xero.Library;
using PriraTor.Connectors.Xero.Library.Model;
using PriraTor.Connectors.Xero.Library.OAuth;
using Xero.Api.Core.Model;
using Xero.Api.Infrastructure.OAuth;
using Xunit;

namespace PriraTor.Connectors.Xero.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData(typeof(InvoiceTypeNames), "invoice type")]
        [InlineData(typeof(InvoiceStatusNames), "invoice status")]
        [InlineData(typeof(CreditNoteTypeNames), "credit note type")]
        [InlineData(typeof(TransactionTypeNames), "transaction type")]
        [InlineData(typeof(TransactionStatusNames), "transaction status")]
        public void NamesMapToTheXeroEnumOfTheSameName(Type names, string kind)
        {
            // Invoking ToEnum by reflection wraps any exception in TargetInvocationException.
            // Rethrowing the inner one lets Assert.Throws<Exception> match it, since that assert
            // accepts only exactly System.Exception.
            Func<string, object> to_enum = name =>
            {
                try
                {
                    return names.GetMethod("ToEnum").Invoke(null, new object[] { name });
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            };

            // Each public field of the names class holds a Xero name. Converting its lower-case
            // form checks that matching ignores case. The enum member found must carry that same
            // name in its EnumMember attribute.
            foreach (var name in names.GetFields().Select(i => (string)i.GetValue(null)))
            {
                var value = to_enum(name.ToLowerInvariant());
                var member = value.GetType().GetField(value.ToString()).GetCustomAttribute<EnumMemberAttribute>();
                Assert.Equal(name, member.Value);
            }

            Assert.Equal("Unknown " + kind + " name: BOGUS", Assert.Throws<Exception>(() => to_enum("BOGUS")).Message);
        }

        /// <summary>
        /// InvoiceNumber and Number both reach the Number property, and case is ignored
        /// ("contact.name"). Indexes start at zero, so [1] is the second line, "Chair". An unknown
        /// member gives null.
        /// </summary>
        [Theory]
        [InlineData("InvoiceNumber", "INV-7")]
        [InlineData("Number", "INV-7")]
        [InlineData("contact.name", "ABC Furniture Ltd")]
        [InlineData("LineItems[1].Description", "Chair")]
        [InlineData("Contact.Nothing", null)]
        public void GetPropertyValueFollowsXeroNamesAndPaths(string path, string expected)
        {
            var invoice = new Invoice
            {
                Id = new Guid("b63f7ecd-2bd7-4e11-9296-ea2bd70fc367"),
                Number = "INV-7",
                Contact = new Contact { Name = "ABC Furniture Ltd" },
                LineItems = new List<LineItem> { new LineItem { Description = "Desk" }, new LineItem { Description = "Chair" } },
            };

            var value = XeroUtility.GetPropertyValue(new HostContext(null, null) { Log = TextWriter.Null }, invoice, path);

            Assert.Equal(expected, value?.ToString());
        }

        [Theory]
        [InlineData("Invoices", "InvoiceNumber == \"INV-0002\"", "INV-0002")]
        [InlineData("Invoices", "Contact.Name.Contains(\"Ltd\")", "INV-0002")]
        [InlineData("Invoices", "Number == \"INV-0001\" or Contact.Name.StartsWith(\"Nobody\")", "INV-0001")]
        [InlineData("Contacts", "ContactID == Guid(\"283eef47-c8f1-41c7-a49e-c01de04d6ce9\")", "ABC Furniture Ltd")]
        [InlineData("Contacts", "TaxNumber != NULL and TaxNumber.Replace(\" \",\"\") = \"12345678901\"", "ABC Furniture Ltd")]
        public void CachedWhereFindsWhatXeroFinds(string endpoint, string where, string expected)
        {
            using (var host = new Host())
            {
                Assert.True(host.Connector.CreateApiClient(host.Context, host.Connection, Connector.ActionTypes.KfiBrowse, out var client));
                // find joins the invoice numbers or contact names of all matches with '|', so a
                // wrong extra match changes the string.
                Func<bool, string> find = use_cache => string.Join("|", endpoint == "Invoices"
                    ? client.GetInvoices(where, 0, use_cache).Select(i => i.Number)
                    : client.GetContacts(where, 0, use_cache).Select(i => i.Name));

                // The same where clause must give the same matches without the cache and through
                // it.
                Assert.Equal(expected, find(false));
                Assert.Equal(expected, find(true));
            }
        }

        [Fact]
        public void PagedReadsGoPastTheFirstHundred()
        {
            // Replaces the demo contacts with 150 contacts named Contact 1 to Contact 150.
            Action<JObject> many_contacts = organisation => organisation["Contacts"] = new JArray(Enumerable.Range(1, 150)
                .Select(i => new JObject { ["ContactID"] = Guid.NewGuid().ToString(), ["Name"] = "Contact " + i }));
            using (var host = new Host("", many_contacts))
            {
                var display_values = new List<string>();

                // Contact 150 is past the first hundred, so finding it with caching on needs the
                // later records read too.
                var result = host.Lookup(display_values, new List<string>(), "BrowseMode=Select Contact", "UseCaching=true", "PrimaryQuery=Name == \"Contact 150\"", "DisplayValueFormat={Name}");

                Assert.Equal(ActionResult.OK, result);
                Assert.Equal(new[] { "Contact 150" }, display_values);
                Assert.True(host.Connector.CreateApiClient(host.Context, host.Connection, Connector.ActionTypes.KfiBrowse, out var client));
                Assert.Equal(120, client.GetContacts("", 120).Count);
            }
        }

        // customers in file order: Bayside Club, City Agency, Ridgeway University
        [Theory]
        [InlineData("First Item", "Ignore", "Keep Existing", "false", "IsCustomer == true", "", "Bayside Club")]
        [InlineData("All Items", "Ignore", "Keep Existing", "true", "IsCustomer == true", "", "Bayside Club|City Agency|Ridgeway University")]
        [InlineData("All Items", "Ignore", "Keep Existing", "false", "Name == \"City Agency\"", "", "City Agency")]
        [InlineData("First Item", "Ignore", "Keep Existing", "false", "Name == \"Nobody\"", "", "")]
        [InlineData("First Item", "Show Available Items", "Keep Existing", "true", "Name == \"Nobody\"", "", "ABC Furniture Ltd|Bayside Club|City Agency|Pinnacle Print Supplies|Ridgeway University")]
        [InlineData("First Item", "Ignore", "Keep Existing", "false", "IsCustomer == true", "Old", "Old")]
        [InlineData("First Item", "Ignore", "Replace Existing", "false", "IsCustomer == true", "Old", "Bayside Club")]
        [InlineData("First Item", "Ignore", "Show Available Items", "true", "IsCustomer == true", "Old", "ABC Furniture Ltd|Bayside Club|City Agency|Pinnacle Print Supplies|Ridgeway University")]
        public void LookupFollowsResultTypeFallbackAndExistingValueSettings(string result_type, string fallback, string existing_action, string display_as_list, string query, string existing, string expected)
        {
            // Row by row: First Item keeps only the first match, and All Items keeps them all.
            // With no match, Ignore adds nothing and Show Available Items lists every contact. An
            // existing "Old" stays under Keep Existing, is replaced under Replace Existing, and
            // gives way to the full list under Show Available Items.
            using (var host = new Host())
            {
                var settings = new[] { "BrowseMode=Select Contact", "DisplayValueFormat={Name}", "PrimaryQueryResultType=" + result_type, "PrimaryQueryFallbackAction=" + fallback,
                    "ExistingValueAction=" + existing_action, "DisplayAsList=" + display_as_list, "PrimaryQuery=" + query };
                // display_values starts with the existing value, which the ExistingValueAction
                // setting acts on.
                var display_values = new List<string> { existing };
                var kfi = host.Create<IKfiBrowse>(null, out var kfi_settings, settings);

                var result = kfi.GetFieldValues(host.Context, host.Connection, kfi_settings, display_values, new List<string>());
                kfi.GetKfiFieldType(host.Context, host.Connection, kfi_settings, out var field_type);

                Assert.Equal(ActionResult.OK, result);
                Assert.Equal(expected, string.Join("|", display_values));
                // The field type is List only when DisplayAsList is true, and Text otherwise.
                Assert.Equal(display_as_list == "true" ? KfiFieldTypes.List : KfiFieldTypes.Text, field_type);
            }
        }

        [Fact]
        public void DisplayFormatFillsPlaceholdersAndBlankHiddenFormatLeavesHiddenValues()
        {
            using (var host = new Host())
            {
                var display_values = new List<string>();
                var hidden_values = new List<string> { "kept" };
                // Each braced path in the display format is filled from the matched invoice,
                // including the nested {Contact.Name} and the indexed {LineItems[0].ItemCode}. The
                // blank HiddenValueFormat leaves the hidden list as it was.
                var kfi = host.Create<IKfiBrowse>(null, out var settings, "BrowseMode=Select Invoice", "PrimaryQuery=InvoiceNumber == \"INV-0002\"",
                    "DisplayValueFormat={InvoiceNumber} from {Contact.Name} ({LineItems[0].ItemCode})", "HiddenValueFormat=");

                Assert.Equal(ActionResult.OK, kfi.GetFieldValues(host.Context, host.Connection, settings, display_values, hidden_values));
                kfi.FieldReturnsHiddenData(host.Context, host.Connection, settings, out var returns_hidden_data);

                Assert.Equal(new[] { "INV-0002 from ABC Furniture Ltd (DESK-01)" }, display_values);
                Assert.Equal(new[] { "kept" }, hidden_values);
                Assert.False(returns_hidden_data);
            }
        }

        [Fact]
        public void TokenStoreKeepsOneTokenPerUserUntilDropped()
        {
            // Add keeps one token per user id, and a later token for the same user replaces the
            // earlier one. Find gives null for a whitespace-only id, a null id or an unknown user.
            // Delete removes only that user's token.
            var store = new MemoryTokenStore();
            var anna_first = new Token { UserId = "anna", TokenKey = "a1" };
            var anna = new Token { UserId = "anna", TokenKey = "a2" };
            var ben = new Token { UserId = "ben", TokenKey = "b1" };

            store.Add(anna_first);
            store.Add(ben);
            store.Add(anna);
            store.Add(new Token { UserId = " " });

            Assert.Same(anna, store.Find("anna"));
            Assert.Same(ben, store.Find("ben"));
            Assert.Null(store.Find(" "));
            Assert.Null(store.Find(null));
            Assert.Null(store.Find("carl"));

            store.Delete(anna);

            Assert.Null(store.Find("anna"));
            Assert.Same(ben, store.Find("ben"));
        }
    }
}
