// Stand-in for the Codecrete.SwissQRBill.Generator library (not served here): checks a bill against
// the Swiss QR bill's rules and builds the text of its Swiss QR code (version 0200, structured
// addresses) from the cleaned fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Codecrete.SwissQRBill.Generator
{
    internal class Payload
    {
        public string Account, Currency, Amount, ReferenceType, Reference, UnstructuredMessage, BillInformation;
        public Address Creditor, Debtor;
        public List<AlternativeScheme> AlternativeSchemes;

        /// <summary>Cleans the bill's fields and checks them; throws QRBillValidationException on any error.</summary>
        public static Payload Validate(Bill bill)
        {
            var result = new ValidationResult();
            var p = new Payload();

            p.Account = Compact(bill.Account);
            if (p.Account.Length == 0)
                result.Add("account", "the account (IBAN) is missing");
            else if (!Regex.IsMatch(p.Account, "^(CH|LI)[0-9]{2}[0-9]{5}[0-9A-Z]{12}$") || Mod97(p.Account.Substring(4) + p.Account.Substring(0, 4)) != 1)
                result.Add("account", "not a valid IBAN of Switzerland or Liechtenstein");

            p.Currency = Trim(bill.Currency);
            if (p.Currency != "CHF" && p.Currency != "EUR")
                result.Add("currency", "the currency must be CHF or EUR");

            if (bill.Amount.HasValue)
            {
                if (bill.Amount.Value < 0.01m || bill.Amount.Value > 999999999.99m)
                    result.Add("amount", "the amount must lie between 0.01 and 999999999.99");
                p.Amount = Math.Round(bill.Amount.Value, 2).ToString("0.00", CultureInfo.InvariantCulture);
            }
            else
                p.Amount = "";

            p.Creditor = CheckAddress(bill.Creditor, "creditor", result);
            if (p.Creditor == null)
                result.Add("creditor.name", "the creditor is missing");
            p.Debtor = CheckAddress(bill.Debtor, "debtor", result);

            p.Reference = Compact(bill.Reference);
            // Whether the reference fits the account can only be told for a valid account.
            bool validAccount = result.ValidationMessages.All(m => m.Field != "account");
            if (validAccount && IsQrIban(p.Account))
            {
                p.ReferenceType = "QRR";
                if (!IsQrReference(p.Reference))
                    result.Add("reference", "a QR-IBAN needs a QR reference (27 digits with a valid check digit)");
            }
            else if (p.Reference.Length == 0)
                p.ReferenceType = "NON";
            else if (validAccount)
            {
                p.ReferenceType = "SCOR";
                if (IsQrReference(p.Reference))
                    result.Add("reference", "a QR reference needs a QR-IBAN");
                else if (!Regex.IsMatch(p.Reference, "^RF[0-9]{2}[0-9A-Z]{1,21}$") || Mod97(p.Reference.Substring(4) + p.Reference.Substring(0, 4)) != 1)
                    result.Add("reference", "not a valid creditor reference (ISO 11649)");
            }

            p.UnstructuredMessage = Trim(bill.UnstructuredMessage);
            p.BillInformation = Trim(bill.BillInformation);
            if (p.UnstructuredMessage.Length + p.BillInformation.Length > 140)
                result.Add("unstructuredMessage", "the message and the bill information together exceed 140 characters");

            // Entries without name and instruction are left out.
            p.AlternativeSchemes = (bill.AlternativeSchemes ?? new List<AlternativeScheme>())
                .Where(s => s != null && (Trim(s.Name).Length > 0 || Trim(s.Instruction).Length > 0))
                .Select(s => new AlternativeScheme { Name = Trim(s.Name), Instruction = Trim(s.Instruction) }).ToList();
            if (p.AlternativeSchemes.Count > 2)
                result.Add("alternativeSchemes", "at most two alternative schemes are allowed");
            if (p.AlternativeSchemes.Any(s => s.Instruction.Length == 0 || s.Instruction.Length > 100))
                result.Add("alternativeSchemes", "an alternative scheme needs an instruction of at most 100 characters");

            if (result.HasErrors)
                throw new QRBillValidationException(result);
            return p;
        }

        /// <summary>The Swiss QR code's text: one element a line, separated by line feeds.</summary>
        public string ToText()
        {
            var lines = new List<string> { "SPC", "0200", "1", Account };
            AddAddress(lines, Creditor);
            AddAddress(lines, null); // ultimate creditor: reserved for future use, stays empty
            lines.Add(Amount);
            lines.Add(Currency);
            AddAddress(lines, Debtor);
            lines.Add(ReferenceType);
            lines.Add(Reference);
            lines.Add(UnstructuredMessage);
            lines.Add("EPD");
            if (BillInformation.Length > 0 || AlternativeSchemes.Count > 0)
                lines.Add(BillInformation);
            lines.AddRange(AlternativeSchemes.Select(s => s.Instruction));
            return string.Join("\n", lines);
        }

        private static void AddAddress(List<string> lines, Address a)
        {
            if (a == null)
                lines.AddRange(Enumerable.Repeat("", 7));
            else
                lines.AddRange(new[] { "S", a.Name, a.Street, a.HouseNo, a.PostalCode, a.Town, a.CountryCode });
        }

        /// <summary>Returns the trimmed address, or null when all its fields are empty.</summary>
        private static Address CheckAddress(Address address, string prefix, ValidationResult result)
        {
            if (address == null)
                return null;
            // Characters outside the Swiss QR bill's character set are kept unchanged in this
            // stub, unlike the library, which replaces them and adds a warning to the validation
            // result.
            var a = new Address
            {
                Name = Trim(address.Name), Street = Trim(address.Street), HouseNo = Trim(address.HouseNo),
                PostalCode = Trim(address.PostalCode), Town = Trim(address.Town), CountryCode = Trim(address.CountryCode).ToUpperInvariant()
            };
            if ((a.Name + a.Street + a.HouseNo + a.PostalCode + a.Town + a.CountryCode).Length == 0)
                return null;
            // A field longer than its limit is an error in this stub, so Validate throws; the
            // library instead clips the field to its limit and gives only a warning.
            CheckField(result, prefix + ".name", a.Name, 70, true);
            CheckField(result, prefix + ".street", a.Street, 70, false);
            CheckField(result, prefix + ".houseNo", a.HouseNo, 16, false);
            CheckField(result, prefix + ".postalCode", a.PostalCode, 16, true);
            CheckField(result, prefix + ".town", a.Town, 35, true);
            if (!Regex.IsMatch(a.CountryCode, "^[A-Z]{2}$"))
                result.Add(prefix + ".countryCode", "a two-letter country code is required");
            return a;
        }

        private static void CheckField(ValidationResult result, string field, string value, int maxLength, bool required)
        {
            if (required && value.Length == 0)
                result.Add(field, "the field is required");
            else if (value.Length > maxLength)
                result.Add(field, "the field is longer than " + maxLength + " characters");
        }

        /// <summary>QR-IBANs have an institution id (positions 5 to 9) from 30000 to 31999.</summary>
        private static bool IsQrIban(string iban)
        {
            int iid = int.Parse(iban.Substring(4, 5), CultureInfo.InvariantCulture);
            return iid >= 30000 && iid <= 31999;
        }

        /// <summary>27 digits, the last one the check digit of the others (recursive modulo 10).</summary>
        private static bool IsQrReference(string reference)
        {
            if (!Regex.IsMatch(reference, "^[0-9]{27}$"))
                return false;
            int[] table = { 0, 9, 4, 6, 8, 2, 7, 1, 3, 5 };
            int carry = 0;
            for (int i = 0; i < 26; i++)
                carry = table[(carry + reference[i] - '0') % 10];
            return (10 - carry) % 10 == reference[26] - '0';
        }

        /// <summary>The ISO 7064 remainder modulo 97, letters counting as 10 to 35.</summary>
        private static int Mod97(string text)
        {
            int remainder = 0;
            foreach (char c in text)
            {
                int value = char.IsDigit(c) ? c - '0' : c - 'A' + 10;
                remainder = (remainder * (value < 10 ? 10 : 100) + value) % 97;
            }
            return remainder;
        }

        private static string Trim(string value) => (value ?? "").Trim();

        private static string Compact(string value) => Trim(value).Replace(" ", "").ToUpperInvariant();
    }
}
