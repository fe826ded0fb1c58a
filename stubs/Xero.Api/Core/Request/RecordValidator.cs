// Stand-in for the Xero .NET SDK and the Xero API: Xero's checks of a new record against the organisation, and the filling in of its references.
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Core.Model;
using Xero.Api.Model;

namespace Xero.Api.Core.Request
{
    /// <summary>
    /// The Xero .NET SDK has no RecordValidator: the Xero API makes these checks on its own servers
    /// and answers a refused record with a ValidationException.
    /// </summary>
    public class RecordValidator
    {
        private readonly Organisation _organisation;

        public RecordValidator(Organisation organisation)
        {
            _organisation = organisation;
        }

        public List<ValidationError> Errors { get; } = new List<ValidationError>();

        public void CheckNewContact(Contact contact)
        {
            if (string.IsNullOrWhiteSpace(contact.Name))
            {
                AddError("The contact name must be specified.");
            }
            else if (_organisation.Contacts.Any(existing => string.Equals((existing.Name ?? "").Trim(), contact.Name.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                AddError("The contact name " + contact.Name + " is already assigned to another contact. The contact name must be unique across all active contacts.");
            }
        }

        // Returns the organisation's contact as a reference (ContactID and Name).
        public Contact ContactReference(Contact contact)
        {
            if (contact == null || contact.Id == Guid.Empty)
            {
                AddError("A Contact must be specified for this type of transaction.");
                return contact;
            }

            var found = _organisation.Contacts.FirstOrDefault(existing => existing.Id == contact.Id);
            if (found == null)
            {
                AddError("The contact with ContactID " + contact.Id + " could not be found.");
                return contact;
            }

            return new Contact { Id = found.Id, Name = found.Name };
        }

        public void CheckCurrency(string currency_code)
        {
            if (!string.IsNullOrEmpty(currency_code) && !_organisation.Currencies.Any(currency => string.Equals(currency.Code, currency_code, StringComparison.OrdinalIgnoreCase)))
            {
                AddError("The currency code " + currency_code + " is not a currency of this organisation.");
            }
        }

        public void CheckLineItems(IEnumerable<LineItem> line_items)
        {
            foreach (var line_item in line_items ?? Enumerable.Empty<LineItem>())
            {
                if (!string.IsNullOrEmpty(line_item.AccountCode) && !_organisation.Accounts.Any(account => string.Equals(account.Code, line_item.AccountCode, StringComparison.OrdinalIgnoreCase)))
                {
                    AddError("Account code '" + line_item.AccountCode + "' is not a valid code for this document.");
                }

                if (!string.IsNullOrEmpty(line_item.TaxType) && !_organisation.TaxRates.Any(tax_rate => string.Equals(tax_rate.TaxType, line_item.TaxType, StringComparison.OrdinalIgnoreCase)))
                {
                    AddError("The TaxType code '" + line_item.TaxType + "' does not exist or cannot be used with this type of transaction.");
                }

                if (!string.IsNullOrEmpty(line_item.ItemCode) && !_organisation.Items.Any(item => string.Equals(item.Code, line_item.ItemCode, StringComparison.OrdinalIgnoreCase)))
                {
                    AddError("Item code '" + line_item.ItemCode + "' is not valid.");
                }

                foreach (var tracking in line_item.Tracking ?? new ItemTracking())
                {
                    var category = _organisation.TrackingCategories.FirstOrDefault(existing => string.Equals(existing.Name, tracking.Name, StringComparison.OrdinalIgnoreCase));
                    if (category == null)
                    {
                        AddError("The tracking category '" + tracking.Name + "' does not exist.");
                    }
                    else if (!(category.Options ?? new List<Option>()).Any(option => string.Equals(option.Name, tracking.Option, StringComparison.OrdinalIgnoreCase)))
                    {
                        AddError("The tracking option '" + tracking.Option + "' does not exist in tracking category '" + category.Name + "'.");
                    }
                }
            }
        }

        // Returns the organisation's BANK account named by AccountID or Code, as a reference (AccountID, Code and Name).
        public Account BankAccountReference(Account account)
        {
            var found = FindAccount(account, "A BankAccount must be specified for this type of transaction.");
            if (found != null && !string.Equals(found.Type, "BANK", StringComparison.OrdinalIgnoreCase))
            {
                AddError("Account " + found.Code + " is not a bank account: the BankAccount must be an account of type BANK.");
            }

            return found == null ? account : new Account { Id = found.Id, Code = found.Code, Name = found.Name };
        }

        // Returns the account a payment is made to or from, as a reference; it must be a BANK account or enabled for payments.
        public Account PaymentAccountReference(Account account)
        {
            var found = FindAccount(account, "An Account must be specified for a payment.");
            if (found != null && !string.Equals(found.Type, "BANK", StringComparison.OrdinalIgnoreCase) && !found.EnablePaymentsToAccount)
            {
                AddError("Account " + found.Code + " is not a bank account and payments to it are not enabled: payments can only be made to or from BANK accounts or accounts enabled for payments.");
            }

            return found == null ? account : new Account { Id = found.Id, Code = found.Code, Name = found.Name };
        }

        // Returns the paid invoice as a reference (InvoiceID, number, type, status and contact).
        public Invoice InvoiceReference(Invoice invoice)
        {
            if (invoice == null || invoice.Id == Guid.Empty)
            {
                AddError("An Invoice must be specified for a payment.");
                return invoice;
            }

            var found = _organisation.Invoices.FirstOrDefault(existing => existing.Id == invoice.Id);
            if (found == null)
            {
                AddError("The invoice with InvoiceID " + invoice.Id + " could not be found.");
                return invoice;
            }

            return new Invoice { Id = found.Id, Number = found.Number, Type = found.Type, Status = found.Status, LineAmountTypes = found.LineAmountTypes, Contact = found.Contact };
        }

        // The next number after the highest one with the prefix, e.g. INV-0003 after INV-0002.
        public static string NextNumber(string prefix, IEnumerable<string> numbers)
        {
            var highest = 0;
            foreach (var number in numbers.Where(existing => existing != null && existing.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                int value;
                if (int.TryParse(number.Substring(prefix.Length), out value) && value > highest)
                {
                    highest = value;
                }
            }

            return prefix + (highest + 1).ToString("D4");
        }

        private Account FindAccount(Account account, string missing_message)
        {
            if (account == null || (account.Id == Guid.Empty && string.IsNullOrEmpty(account.Code)))
            {
                AddError(missing_message);
                return null;
            }

            var found = account.Id != Guid.Empty
                ? _organisation.Accounts.FirstOrDefault(existing => existing.Id == account.Id)
                : _organisation.Accounts.FirstOrDefault(existing => string.Equals(existing.Code, account.Code, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                AddError("The account " + (account.Id != Guid.Empty ? "with AccountID " + account.Id : "with Code " + account.Code) + " could not be found.");
            }

            return found;
        }

        private void AddError(string message)
        {
            Errors.Add(new ValidationError { Message = message });
        }
    }
}
