/*
 * Uploads scan.pdf through each upload action via Host.Upload, then checks the organisation file.
 * The tests cover the stored record with its contact, lines and attachment; refusals from the
 * store, which become user errors with nothing stored; line order; tracking categories; the basic
 * actions' line syntax and CSV lines; and invoice payments. The first two tests run over all five
 * actions listed in Uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Client;
using Xunit;

namespace PriraTor.Connectors.Xero.Tests
{
    public class UploadTests
    {
        // action id, stored collection, its number member, the number's upload field, the line field prefix, one more field
        public static IEnumerable<object[]> Uploads
        {
            get
            {
                // The full actions address lines as nested sets, "Line Items/Line Item 1/Field".
                // The basic actions use a "Line: " prefix, and "Line[n]: " for line n.
                const string LINE = "Line Items/Line Item 1/";
                yield return new object[] { "Invoice", "Invoices", "InvoiceNumber", "Invoice Number", LINE, "Currency Code=AUD" };
                yield return new object[] { "InvoiceBasic", "Invoices", "InvoiceNumber", "Invoice Number", "Line: ", "Currency Code=AUD" };
                yield return new object[] { "CreditNote", "CreditNotes", "CreditNoteNumber", "Credit Note Number", LINE, "Currency Code=AUD" };
                // Bank transactions have a Reference instead of a number, and they need a bank
                // account, given here by code 090.
                yield return new object[] { "BankTransaction", "BankTransactions", "Reference", "Reference", LINE, "Bank Account=090" };
                yield return new object[] { "BankTransactionBasic", "BankTransactions", "Reference", "Reference", "Line: ", "Bank Account=090" };
            }
        }

        [Theory]
        [MemberData(nameof(Uploads))]
        public void UploadStoresRecordWithAttachment(string action_id, string collection, string number_member, string number_field, string line, string field)
        {
            using (var host = new Host())
            {
                // Total "$1,100.00" is expected to be stored as LineAmount 1100, with the currency
                // sign and the grouping comma dropped.
                var result = host.Upload(action_id, "Contact ID=" + Host.SUPPLIER_ID, number_field + "=T-100", field,
                    line + "Description=Desk", line + "Account Code=429", line + "Total=$1,100.00");

                Assert.Equal(ActionResult.Success, result);
                var record = host.Record(collection, number_member, "T-100");
                Assert.Equal(Host.SUPPLIER_ID, (string)record["Contact"]["ContactID"]);
                Assert.Equal("Desk", (string)record["LineItems"][0]["Description"]);
                Assert.Equal(1100m, (decimal)record["LineItems"][0]["LineAmount"]);
                var attachment = host.Organisation["Attachments"].Single();
                // The id member is the collection name with its trailing s removed, plus ID, so
                // Invoices gives InvoiceID and BankTransactions gives BankTransactionID.
                Assert.Equal((string)record[collection.TrimEnd('s') + "ID"], (string)attachment["ParentID"]);
                Assert.Equal("scan.pdf", (string)attachment["FileName"]);
                Assert.Equal(Host.DOCUMENT, Convert.FromBase64String((string)attachment["Content"]));
            }
        }

        [Theory]
        [MemberData(nameof(Uploads))]
        public void XeroRefusalBecomesUserError(string action_id, string collection, string number_member, string number_field, string line, string field)
        {
            using (var host = new Host())
            {
                // Account code 999 is refused. The refusal message becomes the only user error,
                // and neither the record nor the attachment is stored.
                var result = host.Upload(action_id, "Contact ID=" + Host.SUPPLIER_ID, number_field + "=T-100", field, line + "Description=Desk", line + "Account Code=999");

                Assert.NotEqual(ActionResult.Success, result);
                Assert.Equal(new[] { "Account code '999' is not a valid code for this document." }, host.Context.UserErrorMessages);
                Assert.Null(host.Record(collection, number_member, "T-100"));
                Assert.Empty(host.Organisation["Attachments"]);
            }
        }

        [Fact]
        public void LineSetsUploadInNaturalOrderAndEmptySetsAreIgnored()
        {
            using (var host = new Host())
            {
                // Line Item 10 is mapped before Line Item 2, yet the stored order is Two, Ten.
                // This is number order, not text order or mapping order.
                var result = host.Upload("Invoice", "Contact ID=" + Host.SUPPLIER_ID, "Invoice Number=T-200",
                    "Line Items/Line Item 10/Description=Ten", "Line Items/Line Item 10/Account Code=429",
                    "Line Items/Line Item 2/Description=Two", "Line Items/Line Item 2/Account Code=429");

                Assert.Equal(ActionResult.Success, result);
                var lines = host.Record("Invoices", "InvoiceNumber", "T-200")["LineItems"];
                Assert.Equal(new[] { "Two", "Ten" }, lines.Select(i => (string)i["Description"]));
                // The invoice's Payments set has no values mapped, so no payment is stored.
                Assert.Empty(host.Organisation["Payments"]);
            }
        }

        [Fact]
        public void BankTransactionLineKeepsTrackingCategories()
        {
            using (var host = new Host())
            {
                // The field Tracking Categories/Region=North becomes one Tracking entry, with Name
                // Region and Option North.
                var result = host.Upload("BankTransaction", "Contact ID=" + Host.SUPPLIER_ID, "Bank Account=090", "Reference=T-300",
                    "Line Items/Line Item 1/Description=Desk", "Line Items/Line Item 1/Account Code=429", "Line Items/Line Item 1/Tracking Categories/Region=North");

                Assert.Equal(ActionResult.Success, result);
                var tracking = host.Record("BankTransactions", "Reference", "T-300")["LineItems"][0]["Tracking"].Single();
                Assert.Equal("Region", (string)tracking["Name"]);
                Assert.Equal("North", (string)tracking["Option"]);
            }
        }

        [Fact]
        public void BasicInvoiceLinesFollowLineNumbersAndSkipLine()
        {
            using (var host = new Host())
            {
                var result = host.Upload("InvoiceBasic", "Contact ID=" + Host.SUPPLIER_ID, "Invoice Number=T-400",
                    "Line[3]: Description=Three", "Line[3]: Account Code=429", "Line[3]: Tracking Category: Region=South",
                    "Line: Description=One", "Line: Account Code=429",
                    "Line[2]: Description=Two", "Line[2]: Account Code=429", "Line[2]: Skip Line=Yes");

                Assert.Equal(ActionResult.Success, result);
                var lines = host.Record("Invoices", "InvoiceNumber", "T-400")["LineItems"];
                Assert.Equal(new[] { "One", "Three" }, lines.Select(i => (string)i["Description"]));
                Assert.Equal("South", (string)lines[1]["Tracking"][0]["Option"]);
            }
        }

        [Fact]
        public void BasicInvoiceReadsLinesFromCsvBesideTheDocument()
        {
            using (var host = new Host())
            {
                // With Line Items Index Path set, each mapped line value names a CSV column that
                // is read row by row from lines.csv beside the document. The Lamp row is dropped
                // because its Skip is Yes; the Desk row has a blank Skip and is kept.
                File.WriteAllText(Path.Combine(host.Folder, "lines.csv"), "Item,Amount,Code,Skip\nChair,\"$1,100.00\",429,No\nLamp,20,429,Yes\nDesk,550,429,\n");

                var result = host.Upload("InvoiceBasic", "Contact ID=" + Host.SUPPLIER_ID, "Invoice Number=T-500", "Line Items Index Path=lines.csv",
                    "Line: Description=Item", "Line: Total=Amount", "Line: Account Code=Code", "Line: Skip Line=Skip");

                Assert.Equal(ActionResult.Success, result);
                var lines = host.Record("Invoices", "InvoiceNumber", "T-500")["LineItems"];
                Assert.Equal(new[] { "Chair:1100", "Desk:550" }, lines.Select(i => (string)i["Description"] + ":" + (decimal)i["LineAmount"]));
            }
        }

        [Theory]
        [InlineData("090", null)]
        [InlineData("429", "Account 429 is not a bank account and payments to it are not enabled")]
        public void InvoicePaymentGoesOnlyToBankAccounts(string account_code, string error)
        {
            using (var host = new Host())
            {
                // The payment of 550 goes to account 090 in one row and to 429 in the other. For
                // 429, the upload fails with the given message, and no payment is stored.
                var result = host.Upload("Invoice", "Contact ID=" + Host.SUPPLIER_ID, "Invoice Number=T-600",
                    "Line Items/Line Item 1/Account Code=429", "Line Items/Line Item 1/Total=550",
                    "Payments/Payment 1/Account Code=" + account_code, "Payments/Payment 1/Amount=550", "Payments/Payment 1/Date=2026-12-01");

                var payments = host.Organisation["Payments"];
                if (error == null)
                {
                    Assert.Equal(ActionResult.Success, result);
                    var payment = (JObject)payments.Single();
                    Assert.Equal((string)host.Record("Invoices", "InvoiceNumber", "T-600")["InvoiceID"], (string)payment["Invoice"]["InvoiceID"]);
                    Assert.Equal("090", (string)payment["Account"]["Code"]);
                    Assert.Equal(550m, (decimal)payment["Amount"]);
                }
                else
                {
                    Assert.NotEqual(ActionResult.Success, result);
                    Assert.StartsWith(error, Assert.Single(host.Context.UserErrorMessages));
                    Assert.Empty(payments);
                }
            }
        }
    }
}
