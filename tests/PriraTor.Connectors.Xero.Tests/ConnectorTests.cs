/*
 * Runs the connector's actions through a fresh Host per test. The tests cover session reuse when
 * connecting, KFI lookups by primary query, validation by lookup type and mode, the placeholder
 * chooser that browsing a setting opens (fed by scripted console input), and browsing static field
 * values of an invoice upload.
 */
using System.Collections.Generic;
using System.IO;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using Xunit;

namespace PriraTor.Connectors.Xero.Tests
{
    public class ConnectorTests
    {
        [Fact]
        public void ConnectReusesSessionUntilASettingChanges()
        {
            using (var host = new Host())
            {
                // All three lookups use the same action settings; between the second and third,
                // only a connection setting changes.
                var settings = new[] { "BrowseMode=Select Contact", "UseCaching=false", "PrimaryQuery=Name == \"Bayside Club\"", "DisplayValueFormat={Name}" };
                Assert.Equal(ActionResult.OK, host.Lookup(new List<string>(), new List<string>(), settings));

                // the open session signs with the certificate it loaded
                File.Delete(host.CertificateFile);
                var display_values = new List<string>();
                // This lookup still succeeds with no user error after the certificate file is
                // deleted, which shows that the session opened by the first lookup is reused.
                Assert.Equal(ActionResult.OK, host.Lookup(display_values, new List<string>(), settings));
                Assert.Equal(new[] { "Bayside Club" }, display_values);
                Assert.Empty(host.Context.UserErrorMessages);

                // Changing a connection setting makes the next lookup connect again. With the
                // certificate gone, the connect fails, and exactly one user error is logged,
                // starting "Connect failed - ".
                host.Connection["ApplicationName"].Value = "Another name";
                Assert.Equal(ActionResult.ConnectorError, host.Lookup(new List<string>(), new List<string>(), settings));
                Assert.StartsWith("Connect failed - ", Assert.Single(host.Context.UserErrorMessages));
            }
        }

        [Fact]
        public void LookupFindsContactByPrimaryQuery()
        {
            using (var host = new Host())
            {
                // <<ABN>> in the query is filled from this placeholder. The TaxNumber != NULL test
                // comes before the Replace call, so contacts without a tax number are skipped.
                host.Context.Placeholders["ABN"] = "12345678901";
                var display_values = new List<string>();
                var hidden_values = new List<string>();

                var result = host.Lookup(display_values, hidden_values, "BrowseMode=Select Contact",
                    "PrimaryQuery=TaxNumber != NULL and TaxNumber.Replace(\" \",\"\") = \"<<ABN>>\"", "DisplayValueFormat={Name}", "HiddenValueFormat={ContactID}");

                Assert.Equal(ActionResult.OK, result);
                Assert.Equal(new[] { "ABC Furniture Ltd" }, display_values);
                // SUPPLIER_ID is the ContactID of the single contact matched, returned through
                // HiddenValueFormat {ContactID}.
                Assert.Equal(new[] { Host.SUPPLIER_ID }, hidden_values);
            }
        }

        /// <summary>
        /// With Success When Exists, the value is valid only when the query finds a record; with
        /// Fail When Exists, it is valid only when the query finds none. For example, the Contact
        /// row is valid because &lt;&lt;Supplier&gt;&gt; becomes a name that exists, and the
        /// Currency row is valid because no EUR currency is found.
        /// </summary>
        [Theory]
        [InlineData("Contact", "Success When Exists", "Name == \"<<Supplier>>\"", true)]
        [InlineData("Invoice", "Success When Exists", "InvoiceNumber == \"INV-0009\"", false)]
        [InlineData("Account", "Fail When Exists", "Code == \"090\"", false)]
        [InlineData("Currency", "Fail When Exists", "Code == \"EUR\"", true)]
        public void ValidationFollowsLookupTypeAndMode(string lookup_type, string mode, string query, bool expected_valid)
        {
            using (var host = new Host())
            {
                host.Context.Placeholders["Supplier"] = "ABC Furniture Ltd";
                var validation = host.Create<IValidation>(null, out var settings, "LookupType=" + lookup_type, "ValidationMode=" + mode, "LookupQuery=" + query);
                var errors = new List<string>();

                // The queries here do not use the value passed. The action result stays Success
                // and errors stays empty in every row; only is_valid changes.
                var result = validation.ValidateValues(host.Context, host.Connection, settings, new[] { "value" }, errors, out var is_valid);

                Assert.Equal(ActionResult.Success, result);
                Assert.Equal(expected_valid, is_valid);
                Assert.Empty(errors);
            }
        }

        [Fact]
        public void ValidationRefusesBlankQuery()
        {
            using (var host = new Host())
            {
                // A blank LookupQuery gives Failure, is_valid false and a single error message.
                var validation = host.Create<IValidation>(null, out var settings, "LookupType=Contact", "LookupQuery=");
                var errors = new List<string>();

                var result = validation.ValidateValues(host.Context, host.Connection, settings, new[] { "value" }, errors, out var is_valid);

                Assert.Equal(ActionResult.Failure, result);
                Assert.False(is_valid);
                Assert.Equal(new[] { "Validation lookup must not be blank" }, errors);
            }
        }

        [Theory]
        [InlineData("Select Contact", 2, "{Name}")]
        [InlineData("Select Invoice", 3, "{Type}")]
        public void PlaceholderChooserAppendsChosenProperty(string browse_mode, int choice, string placeholder)
        {
            // the second browse is cancelled by an empty line
            using (var host = new Host(choice + "\n\n"))
            {
                // The first input line is a menu choice: 2 picks Name for contacts and 3 picks
                // Type for invoices. The chosen placeholder is appended after the existing "Value:
                // " text.
                host.Create<IKfiBrowse>(null, out var settings, "BrowseMode=" + browse_mode, "DisplayValueFormat=Value: ");

                // The first browse reads the choice, appends the placeholder and returns true. The
                // second reads the empty line, returns false and leaves the value as it was.
                Assert.True(settings.RaiseSettingBrowsing(host.Context, "DisplayValueFormat"));
                Assert.Equal("Value: " + placeholder, settings["DisplayValueFormat"].Value);
                Assert.False(settings.RaiseSettingBrowsing(host.Context, "DisplayValueFormat"));
                Assert.Equal("Value: " + placeholder, settings["DisplayValueFormat"].Value);
            }
        }

        [Fact]
        public void BrowseStaticFieldGivesChosenValue()
        {
            // contacts by name, accounts by code, payment accounts by id or code (090 BANK, 881 enabled for payments)
            using (var host = new Host("2\n1\n2\n1\n"))
            {
                // No field values are mapped. Each browse call below reads one input line, in call
                // order: 2, 1, 2, 1.
                var upload = host.Create<IUploadDocument>("Invoice", out var settings);
                var fields = host.Fields(upload, settings);
                var contact_id = "";
                var account_code = "";
                var payment_account_id = "";
                var payment_account_code = "";

                Assert.Equal(ActionResult.Success, upload.BrowseStaticFieldValue(host.Context, host.Connection, settings, fields, "Contact ID", ref contact_id));
                // Nested field sets are addressed first by set name, then by item name, for
                // example Line Items and then Line Item 1.
                Assert.Equal(ActionResult.Success, upload.BrowseStaticFieldValue(host.Context, host.Connection, settings, fields["Line Items"]["Line Item 1"], "Account Code", ref account_code));
                Assert.Equal(ActionResult.Success, upload.BrowseStaticFieldValue(host.Context, host.Connection, settings, fields["Payments"]["Payment 1"], "Account Id", ref payment_account_id));
                Assert.Equal(ActionResult.Success, upload.BrowseStaticFieldValue(host.Context, host.Connection, settings, fields["Payments"]["Payment 1"], "Account Code", ref payment_account_code));

                // The contact id comes back in braces, while the payment account id comes back
                // without them.
                Assert.Equal("{9b2f5602-b8c1-4d57-8d60-3df5adda2864}", contact_id);
                Assert.Equal("090", account_code);
                Assert.Equal("7317076a-84f7-4687-a8f3-e06848484fca", payment_account_id);
                Assert.Equal("090", payment_account_code);
            }
        }
    }
}
