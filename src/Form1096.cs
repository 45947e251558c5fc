/*
 * Holds one 2026 Form 1096 record. It checks the record against payer and recipient rules and
 * turns it into named PDF field values. Text properties pass each value through Truncate with a
 * fixed length on both set and get, and the combined city line is rebuilt from four of them on
 * every read. Validate clears the shared _formErrors list and runs the payer and recipient rule
 * sets only when the instance implements those interfaces. It then folds the collected failures
 * into a JSON-like string. ValidateTrue and ValidateFalse are the only methods that add to
 * _formErrors, so every reported message comes from one of their calls.
 */
using FireFormInterfaces;
using FireFormInterfaces.Forms2026;
using FireFormValidations;
using System;
using System.Collections.Generic;
using System.Linq;
using static FireFormInterfaces.InterfaceExtensions;

namespace FireFormData.Forms2026
{
    [FormYear(2026)]
    [FormType("1096")]
    [DataObject]
    [DataOperationClass(typeof(_1096_DatabaseOperations))]
    public class Form1096 : I_1096, IId, IFormValidation
    {
		/// <summary>
		/// Copies StateFiling into a new list, so callers can change the result without touching
		/// the static array. With the array declared empty below, the result is an empty list.
		/// </summary>
		public List<string> StateFilingList()
        {
            return new List<string>(StateFiling);
        }
        /// <summary>
        /// Failed results from the current Validate run. Validate clears this list before running
        /// any rule, so failures from an earlier run never appear in a later result.
        /// </summary>
        List<ValidatorResult> _formErrors = new List<ValidatorResult>();
        /// <summary>
        /// Field keys that count as payer fields. When a failed group's field is in this set,
        /// Validate adds an isPayerValid entry set to "false".
        /// </summary>
        HashSet<string> _payerFields = new HashSet<string>();
        /// <summary>
        /// Field keys that count as recipient fields. A failed group whose field is in this set
        /// makes Validate add an isRecipientValid entry set to "false".
        /// </summary>
        HashSet<string> _recipientFields = new HashSet<string>();

        /// <summary>
        /// Passed unchanged into the ValidationResult that Validate returns, tying each result to
        /// this record.
        /// </summary>
        public long Id { get; set; }
        private string _FILERS_name1;
        /// <summary>
        /// The ?. operator keeps null as null. Any other value goes through Truncate(40) when
        /// stored and again when read, so a value set through the setter already has the limit
        /// applied before it reaches the backing field.
        /// </summary>
        public string FILERS_name1 { get => _FILERS_name1?.Truncate(40); set => _FILERS_name1 = value?.Truncate(40); }

        private string _FILERS_city_;
        public string FILERS_city_ { get => _FILERS_city_?.Truncate(60); set => _FILERS_city_ = value?.Truncate(60); }

        /// <summary>
        /// Not passed through Truncate, unlike the text properties around it, so it reaches the PDF
        /// field exactly as set.
        /// </summary>
        public string Select_Payer { get; set; }

        private string _FILERS_name2;
        public string FILERS_name2 { get => _FILERS_name2?.Truncate(50); set => _FILERS_name2 = value?.Truncate(50); }

        private string _FILERS_state_;
        public string FILERS_state_ { get => _FILERS_state_?.Truncate(25); set => _FILERS_state_ = value?.Truncate(25); }

        /// <summary>
        /// Left nullable, and ToFieldData hands null on to FieldDataBool unchanged rather than
        /// turning it into false.
        /// </summary>
        public bool? Flag1099MiscNec { get; set; }

        private string _FILERS_address_1;
        public string FILERS_address_1 { get => _FILERS_address_1?.Truncate(40); set => _FILERS_address_1 = value?.Truncate(40); }

        private string _FILERS_country_;
        public string FILERS_country_ { get => _FILERS_country_?.Truncate(100); set => _FILERS_country_ = value?.Truncate(100); }

        private string _FILERS_address2;
        public string FILERS_address2 { get => _FILERS_address2?.Truncate(40); set => _FILERS_address2 = value?.Truncate(40); }

        private string _FILERS_zip_;
        public string FILERS_zip_ { get => _FILERS_zip_?.Truncate(15); set => _FILERS_zip_ = value?.Truncate(15); }

        /// <summary>
        /// Read-only and rebuilt on every get from the already-truncated city, state, zip and
        /// country. Nothing is cached, so a change to any of the four parts shows up on the next
        /// read and in ToFieldData.
        /// </summary>
        public string FILERS_city_state_country_zip
        {
            get
            {
                
                var cityStateCountryZip = new CityStateZipCountryFormatter();
                cityStateCountryZip.City = FILERS_city_;
                cityStateCountryZip.State = FILERS_state_;
                cityStateCountryZip.Zip = FILERS_zip_;
                cityStateCountryZip.Country = FILERS_country_;

                return cityStateCountryZip.Format();
            }
        }

        private string _Employers_contact_person;
        public string Employers_contact_person { get => _Employers_contact_person?.Truncate(35); set => _Employers_contact_person = value?.Truncate(35); }

        private string _Telephone_number;
        public string Telephone_number { get => _Telephone_number?.Truncate(15); set => _Telephone_number = value?.Truncate(15); }

        private string _Email_address;
        public string Email_address { get => _Email_address?.Truncate(40); set => _Email_address = value?.Truncate(40); }

        private string _Fax_number;
        public string Fax_number { get => _Fax_number?.Truncate(15); set => _Fax_number = value?.Truncate(15); }

        private string _Employer_Identification_Number;
        /// <summary>
        /// At 11 characters, an SSN written as 123-45-6789 fits exactly and an EIN written as
        /// 12-3456789 fits with one to spare.
        /// </summary>
        public string Employer_Identification_Number { get => _Employer_Identification_Number?.Truncate(11); set => _Employer_Identification_Number = value?.Truncate(11); }

        private string _Social_security_number;
        public string Social_security_number { get => _Social_security_number?.Truncate(11); set => _Social_security_number = value?.Truncate(11); }

        private string _Total_number_forms;
        /// <summary>
        /// Kept as text and only truncated, never parsed, so non-numeric input is stored and
        /// printed as given.
        /// </summary>
        public string Total_number_forms { get => _Total_number_forms?.Truncate(15); set => _Total_number_forms = value?.Truncate(15); }

        /// <summary>
        /// Nullable, so an unset amount stays null and is passed as null to FieldDataDecimal in
        /// ToFieldData.
        /// </summary>
        public decimal? Federal_tax_withheld { get; set; }

        public decimal? Total_amount_Form_1096 { get; set; }

        /// <summary>
        /// Each flag below feeds one checkbox in ToFieldData, under a PDF field name that differs
        /// from the property name.
        /// </summary>
        public bool? FlagW2g { get; set; }

        public bool? Flag1097Btc { get; set; }

        public bool? Flag1098C { get; set; }

        public bool? Flag1098Box81 { get; set; }

        public bool? Flag1098E { get; set; }

        public bool? Flag1098F { get; set; }

        public bool? Flag1098Q { get; set; }

        public bool? Flag1098T { get; set; }

        public bool? Flag1099A { get; set; }

        public bool? Flag1099B { get; set; }

        public bool? Flag1099C { get; set; }

        public bool? Flag1099Capital { get; set; }

        public bool? Flag1099Dividends { get; set; }

        public bool? Flag1099G { get; set; }

        public bool? Flag1099Interest { get; set; }

        public bool? Flag1099K { get; set; }

        public bool? Flag1099LifeSettlement { get; set; }

        public bool? Flag1099LongTermCare { get; set; }

        public bool? Flag1099Misc { get; set; }

        public bool? Flag1099Nec { get; set; }

        public bool? Flag1099Oid { get; set; }

        public bool? Flag1099Patronage { get; set; }

        public bool? Flag1099Q { get; set; }

        public bool? Flag1099Qa { get; set; }

        public bool? Flag1099R { get; set; }

        public bool? Flag1099S { get; set; }

        public bool? Flag1099Sa { get; set; }

        public bool? Flag1099Sb { get; set; }

        public bool? Flag3921 { get; set; }

        public bool? Flag3922 { get; set; }

        public bool? Flag5498 { get; set; }

        public bool? Flag5498Esa { get; set; }

        public bool? Flag5498Qa { get; set; }

        public bool? Flag5498Sa { get; set; }

        private string PayerToField(string payerFieldName)
        {
            return "";
        }

        private string RecipientToField(string recipientFieldName)
        {
            return "";
        }

        /// <summary>
        /// Validity is decided only by whether any failed result was collected. The JSON string
        /// lists each failing field with its messages, then payer and recipient flags, then a
        /// combined "form" entry.
        /// </summary>
        public ValidationResult Validate()
        {
            // Clearing first keeps repeated calls on the same instance from piling up old
            // failures.
            _formErrors.Clear();
            // The pattern match checks the runtime type, so payer rules run only when some
            // interface of the instance brings in IFireFormPayer.
            if (this is IFireFormPayer payer)
            {
                PayerValidation(payer);
            }

            if (this is IFireFormRecipient recipient)
            {
                RecipientValidation(recipient);
            }

            FormValidation();

            var isFormValid = true;
            var isPayerValid = true;
            var isRecipientValid = true;
            var errorJson = new List<string>();
            var formErrorMessages = new HashSet<string>();

            // Only failed results are kept. GroupBy keeps groups in the order each field first
            // failed, so the JSON entries follow the order the rules ran.
            var groups = _formErrors.Where(q => !q.IsValid).GroupBy(q => q.Field, (key, g) => new { field = key, validators = g.ToList() });
            foreach (var group in groups)
            {
                isFormValid = false;
                var messages = new List<string>();
                // Distinct relies on ValidatorResult's own equality. The Contains check still
                // keeps each message once per field even when two results with the same message
                // are not equal.
                foreach (var validator in group.validators.Distinct())
                {
                    if (!messages.Contains(validator.Message))
                        messages.Add(validator.Message);
                    // A set, so a message that failed on several fields appears only once in the
                    // "form" entry.
                    formErrorMessages.Add(validator.Message);
                }
                var errorMessage = string.Join("|", messages);
                // A field may be in both sets, in which case one group clears both flags.
                if (_payerFields.Contains(group.field))
                {
                    isPayerValid = false;
                }
                if (_recipientFields.Contains(group.field))
                {
                    isRecipientValid = false;
                }

                // For example, a field X that failed with messages A and B adds "X":"A|B". The
                // message text is placed between the quotes exactly as given.
                errorJson.Add("\"" + group.field + "\":" + "\"" + errorMessage + "\"");
            }

            // The flag entries are written only when false and come after all field entries; a
            // valid side adds no entry at all.
            if (!isPayerValid)
            {
                errorJson.Add("\"" + "isPayerValid" + "\":" + "\"" + "false" + "\"");
            }

            if (!isRecipientValid)
            {
                errorJson.Add("\"" + "isRecipientValid" + "\":" + "\"" + "false" + "\"");
            }

            string joinedFormErrorMessages = string.Join("|", formErrorMessages);
            // Skipped when no message was collected, so a fully valid form has no "form" key.
            if (joinedFormErrorMessages.Length > 0)
                errorJson.Add("\"form\"" + ":" + "\"" + joinedFormErrorMessages + "\"");

            // With no failures errorJson is empty, and the result is "{" followed by two spaces
            // and "}". With one failure it looks like { "X":"A", "form":"A" }.
            String json = "{ " + String.Join(", ", errorJson) + " }";

            return new ValidationResult(Id, isFormValid, json);
        }

        private void FormValidation()
        {
        }

        /// <summary>
        /// Every rule runs whether or not an earlier one failed, so one field can collect several
        /// messages. TIN shape picks the name rule: two digits, a hyphen and seven digits
        /// (12-3456789) is treated as EIN; three, two and four digits (123-45-6789) as SSN.
        /// </summary>
        private void PayerValidation(IFireFormPayer payer)
        {
            // A missing TIN is reported here, and the name rules below still run with it empty.
            ValidateTrue(payer.TinNumber.IsEmpty(), "This field is required.", PayerToField(nameof(payer.TinNumber)));

            // Payers that also expose separate first and last names get TIN-dependent name rules;
            // all others simply need Name.
            if (this is IFireFormPayerNames payerName)
            {
                ValidateTrue(payer.Name.IsEmpty()
                                && payer.TinNumber.IsMatch(@"^\d{2}-\d{7}$"),
                            "Payer's business or entity name is required when TIN type is EIN.", PayerToField(nameof(payer.Name)));

                // A TIN matching neither shape, such as 123456789 with no hyphens, still needs the
                // business name.
                ValidateTrue(payer.Name.IsEmpty()
                                && !payer.TinNumber.IsMatch(@"^\d{2}-\d{7}$")
                                && !payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"),
                            "Payer's business or entity name is required.", PayerToField(nameof(payer.Name)));

                // With an SSN-shaped TIN, first and last names are each required on their own and
                // Name is not required by these rules.
                ValidateTrue(payerName.FirstName.IsEmpty()
                                && payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"),
                            "Payer's first name is required if TIN type is SSN.", PayerToField(nameof(payerName.FirstName)));

                ValidateTrue(payerName.LastName.IsEmpty()
                                && payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"),
                            "Payer’s last name is required if TIN type is SSN.", PayerToField(nameof(payerName.LastName)));
            }
            else
            {
                ValidateTrue(payer.Name.IsEmpty(), "Payer's name is required.", PayerToField(nameof(payer.Name)));
            }

            // Skipped for an empty name so that only the required rule reports it. Allowed
            // characters are letters, digits, comma, period, ampersand, apostrophe, hyphen and
            // space, so "Smith & Sons, Inc." passes and "Smith/Sons" fails.
            ValidateTrue(!payer.Name.IsEmpty() && !payer.Name.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                        "Payer name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", PayerToField(nameof(payer.Name)));

            ValidateTrue(payer.StreetAddress.IsEmpty(), "This field is required.", PayerToField(nameof(payer.StreetAddress)));
            // The value is trimmed first, so " 000 " counts as all zeros and is rejected, while
            // "100 Main" passes.
            ValidateTrue(!payer.StreetAddress.IsEmpty() && payer.StreetAddress.Trim().IsMatch(@"^[0]+$"), "Please enter a valid Address.", PayerToField(nameof(payer.StreetAddress)));

            ValidateTrue(payer.Country.IsEmpty(), "This field is required.", PayerToField(nameof(payer.Country)));
            // Any country other than exactly "US" fails, for example "CA".
            ValidateTrue(!payer.Country.IsEmpty() && !payer.Country.IsMatch(@"^(US)$"),
                        "Only US is accepted for Payer country.", PayerToField(nameof(payer.Country)));

            ValidateTrue(payer.State.IsEmpty(), "This field is required.", PayerToField(nameof(payer.State)));
            // The pattern is anchored at both ends, so the whole value must be one of the listed
            // two-letter codes: "TX" passes, "Texas" and "TX " fail.
            ValidateTrue(!payer.State.IsEmpty() && !payer.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"), "Please enter a valid state code.", PayerToField(nameof(payer.State)));

            ValidateTrue(payer.City.IsEmpty(), "This field is required.", PayerToField(nameof(payer.City)));
            // Unlike the name check, the city is trimmed first, so leading or trailing spaces
            // alone never make it fail.
            ValidateTrue(!payer.City.IsEmpty() && !payer.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                        "Please enter a valid City.", PayerToField(nameof(payer.City)));

            ValidateTrue(payer.PostalCode.IsEmpty(), "This field is required.", PayerToField(nameof(payer.PostalCode)));
            // For 1042-S forms the postal code is still required above, but its format is not
            // checked.
            if (!(this is I_1042_S))
            {
                // Accepts 5 digits, 9 digits, or 5 digits, a hyphen and 4 digits: "12345",
                // "123456789" and "12345-6789" pass; "1234" and "12345 6789" fail.
                ValidateTrue(!payer.PostalCode.IsEmpty() && !payer.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"),
                            "Please enter a valid ZIP code.", PayerToField(nameof(payer.PostalCode)));
            }

            // Applies to US, Canadian or blank country. It allows optional parentheses, hyphens
            // and spaces, and rejects area or exchange 000, repeated-digit numbers and two
            // sequences: "(555) 123-4567" passes, "555-555-5555" and "123-456-7890" fail.
            ValidateTrue(!payer.PhoneNumber.IsEmpty() && (payer.Country.IsEmpty() || payer.Country.IsEqual("US") || payer.Country.IsEqual("CA")) && !payer.PhoneNumber.IsMatch(@"^(?!\(?111\)?-? *(111)-? *-?(1111))(?!\(?222\)?-? *(222)-? *-?(2222))(?!\(?333\)?-? *(333)-? *-?(3333))(?!\(?444\)?-? *(444)-? *-?(4444))(?!\(?555\)?-? *(555)-? *-?(5555))(?!\(?666\)?-? *(666)-? *-?(6666))(?!\(?777\)?-? *(777)-? *-?(7777))(?!\(?888\)?-? *(888)-? *-?(8888))(?!\(?999\)?-? *(999)-? *-?(9999))(?!\(?987\)?-? *(654)-? *-?(3210))(?!\(?123\)?-? *(456)-? *-?(7890))(?!\(?000\)?)\(?\d{3}\)?-? *(?!000)\d{3}-? *-?\d{4}$"),
                         "Please enter a valid phone number.", PayerToField(nameof(payer.PhoneNumber)));

            ValidateTrue(!payer.Email.IsEmpty() && !payer.Email.IsMatch(@"^(([A-Za-z0-9~!#$%^&*_+{}|?’=/`](\.|-|\+){0,1})+[A-Za-z0-9~!#$%^&*_+{}|?’=/`]|[A-Za-z0-9])\@([A-Za-z0-9])+((-){0,1}[A-Za-z0-9]+)+((\.){1}[A-Za-z0-9]+)+$"),
                        "Please enter a valid email.", PayerToField(nameof(payer.Email)));

            // Phone requirements by form type are separate ifs, so a type implementing interfaces
            // from several groups receives each matching message, and its phone field can carry
            // more than one.
            if (this is I_1099_MISC || this is I_1099_NEC || this is I_1099_B || this is I_1099_DIV || this is I_1099_INT || this is I_1099_R || this is I_1099_G)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Payer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }

            // Same required-phone rule as above with employer wording; I_940 gets the same wording
            // in its own check further down.
            if (this is IW_2 || this is IW_2C || this is I_1094_C || this is I_1095_C)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Employer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }

            if (this is I_1098_T || this is I_1099_S || this is I_1099_K)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Filer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }

            if (this is I_1095_B || this is I_5498_QA)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Issuer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_5498)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Trustee or Issuer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }

            if (this is I_5498_SA || this is I_941)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Trustee Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }

            if (this is I_1098)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Lender Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }

            if (this is I_1099_C)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Creditor Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }

            // Applies to 1042-S; together with the skipped ZIP format above, this is the only
            // place that form gets its own payer rule.
            if (this is I_1042_S)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Witholding Agent Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
            if (this is I_940)
            {
                ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Employer Telephone no.", PayerToField(nameof(payer.PhoneNumber)));
            }
        }

        /// <summary>
        /// Like the payer rules, every check runs independently and failures accumulate. Name rules
        /// depend on whether the recipient exposes a business name, and several format checks
        /// depend on the country value.
        /// </summary>
        private void RecipientValidation(IFireFormRecipient recipient)
        {
            // For 1095-B recipients the TIN may be empty. The name rules below still look at its
            // shape.
            if (!(this is I_1095_B))
            {
                ValidateTrue(recipient.TinNumber.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.TinNumber)));
            }

            // Checked for every recipient, before the business-name split, and skipped when empty
            // so the required rules alone report a missing name.
            ValidateTrue(!recipient.FirstName.IsEmpty() && !recipient.FirstName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                "Recipient first name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(recipient.FirstName)));

            // Recipients with a business name follow the same EIN and SSN split as the payer
            // rules, plus an extra rule for TINs of neither shape.
            if (this is IFireFormRecipientBusinessName recipientName)
            {
                ValidateTrue(recipientName.BusinessName.IsEmpty()
                                && recipient.TinNumber.IsMatch(@"^\d{2}-\d{7}$"),
                            "Recipient's business or entity name is required when TIN type is EIN.", RecipientToField(nameof(recipientName.BusinessName)));

                ValidateTrue(recipient.FirstName.IsEmpty()
                                && recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"),
                            "Recipient's first name is required if TIN type is SSN.", RecipientToField(nameof(recipient.FirstName)));

                ValidateTrue(recipient.LastName.IsEmpty()
                                && recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"),
                            "Recipient's last name is required if TIN type is SSN.", RecipientToField(nameof(recipient.LastName)));

                // Covers TINs matching neither shape, including an empty one. With no business
                // name and either name part missing, one message is filed under all three fields.
                // For example, first name "Ann", no last name, no business name and a TIN of
                // 123456789 fails all three.
                ValidateTrue(recipientName.BusinessName.IsEmpty()
                                && (recipient.FirstName.IsEmpty() || recipient.LastName.IsEmpty())
                                && !recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$") && !recipient.TinNumber.IsMatch(@"^\d{2}-\d{7}$"),
                            "You must enter either both first and last name or business or entity name.",
                            RecipientToField(nameof(recipient.FirstName)), RecipientToField(nameof(recipient.LastName)), RecipientToField(nameof(recipientName.BusinessName)));
            }
            else
            {
                // Without a business name only the last name is required; the first name is
                // optional here.
                ValidateTrue(recipient.LastName.IsEmpty(), "Recipient's last name is required.", RecipientToField(nameof(recipient.LastName)));
            }

            ValidateTrue(!recipient.LastName.IsEmpty() && !recipient.LastName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                "Recipient last name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(recipient.LastName)));

            // Letters only, with no limit on how many, so "J" and "Jo" pass and "J." fails on the
            // period.
            ValidateTrue(!recipient.MiddleName.IsEmpty() && !recipient.MiddleName.IsMatch(@"^[a-zA-Z]*$|^$"), "Recipient's Middle Initial may only contain 1 alpha character.", RecipientToField(nameof(recipient.MiddleName)));
            ValidateTrue(!recipient.Suffix.IsEmpty() && !recipient.Suffix.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Recipient suffix may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(recipient.Suffix)));

            ValidateTrue(recipient.StreetAddress1.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.StreetAddress1)));
            // Trimmed before the zeros test, as for the payer address.
            ValidateTrue(!recipient.StreetAddress1.IsEmpty() && recipient.StreetAddress1.Trim().IsMatch(@"^[0]+$"), "Please enter a valid Address.", RecipientToField(nameof(recipient.StreetAddress1)));

            ValidateTrue(recipient.Country.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.Country)));
            // Anchored at both ends, so the value must be exactly one listed two-letter code; "US"
            // is among them.
            ValidateTrue(!recipient.Country.IsEmpty() && !recipient.Country.IsMatch(@"^(AF|AX|AL|AG|AQ|AN|AO|AV|AY|AC|AR|AM|AA|AT|AS|AU|AJ|BF|BA|FQ|BG|BB|BO|BE|BH|BN|BD|BT|BL|BK|BC|BV|BR|IO|VI|BX|BU|UV|BM|BY|CB|CM|CA|CV|CJ|CT|CD|CI|CH|KT|IP|CK|CO|CN|CF|CG|CW|CR|CS|IV|HR|CU|UC|CY|EZ|DA|DX|DJ|DO|DR|TT|EC|EG|ES|EK|ER|EN|ET|FK|FO|FM|FJ|FI|FR|FP|FS|GB|GA|GG|GM|GH|GI|GR|GL|GJ|GQ|GT|GK|GV|PU|GY|HA|HM|VT|HO|HK|HQ|HU|IC|IN|ID|IR|IZ|EI|IS|IT|JM|JN|JA|DQ|JE|JQ|JO|KZ|KE|KQ|KR|KN|KS|KV|KU|KG|LA|LG|LE|LT|LI|LY|LS|LH|LU|MC|MK|MA|MI|MY|MV|ML|MT|IM|RM|MR|MP|MF|MX|MQ|MD|MN|MG|MJ|MH|MO|MZ|WA|NR|BQ|NP|NL|NC|NZ|NU|NG|NI|NE|NF|CQ|NO|MU|OC|PK|PS|LQ|PM|PP|PF|PA|PE|RP|PC|PL|PO|RQ|QA|RO|RS|RW|TB|RN|WS|SM|TP|SA|SG|RI|SE|SL|SN|NN|LO|SI|BP|SO|SF|SX|SP|PG|CE|SH|SC|ST|SB|VC|SU|NS|SV|WZ|SW|SZ|SY|TW|TI|TZ|TH|TO|TL|TN|TD|TS|TU|TX|TK|TV|UG|UP|AE|UK|US|UY|UZ|NH|VE|VM|VQ|WQ|WF|WI|YM|ZA|ZI|OD)$"),
                        "Please enter a valid country code.", RecipientToField(nameof(recipient.Country)));

            // State is required for every country, but its code list below is checked only when
            // the country equals "US".
            ValidateTrue(recipient.State.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.State)));
            ValidateTrue(!recipient.Country.IsEmpty() && recipient.Country.IsEqual("US") && !recipient.State.IsEmpty() && !recipient.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"), "Please enter a valid state code.", RecipientToField(nameof(recipient.State)));

            ValidateTrue(recipient.City.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.City)));
            ValidateTrue(!recipient.City.IsEmpty() && !recipient.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"),
                        "Please enter a valid City.", RecipientToField(nameof(recipient.City)));

            ValidateTrue(recipient.PostalCode.IsEmpty(), "This field is required.", RecipientToField(nameof(recipient.PostalCode)));
            // For 1042-S forms the ZIP format is skipped even for US recipients, while the
            // required check above still applies.
            if (!(this is I_1042_S))
            {
                // Non-US recipients skip the ZIP format entirely, so a value like "SW1A 1AA"
                // passes when the country is not "US".
                ValidateTrue(!recipient.Country.IsEmpty() && recipient.Country.IsEqual("US") && !recipient.PostalCode.IsEmpty() && !recipient.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"),
                            "Please enter a valid ZIP code.", RecipientToField(nameof(recipient.PostalCode)));
            }

            // A blank country falls under both this rule and the next one, so its phone number has
            // to satisfy both patterns.
            ValidateTrue(!recipient.PhoneNumber.IsEmpty() && (recipient.Country.IsEmpty() || recipient.Country.IsEqual("US") || recipient.Country.IsEqual("CA")) && !recipient.PhoneNumber.IsMatch(@"^(?!\(?111\)?-? *(111)-? *-?(1111))(?!\(?222\)?-? *(222)-? *-?(2222))(?!\(?333\)?-? *(333)-? *-?(3333))(?!\(?444\)?-? *(444)-? *-?(4444))(?!\(?555\)?-? *(555)-? *-?(5555))(?!\(?666\)?-? *(666)-? *-?(6666))(?!\(?777\)?-? *(777)-? *-?(7777))(?!\(?888\)?-? *(888)-? *-?(8888))(?!\(?999\)?-? *(999)-? *-?(9999))(?!\(?987\)?-? *(654)-? *-?(3210))(?!\(?123\)?-? *(456)-? *-?(7890))(?!\(?000\)?)\(?\d{3}\)?-? *(?!000)\d{3}-? *-?\d{4}$"),
                 "Please enter a valid phone number.", RecipientToField(nameof(recipient.PhoneNumber)));

            // For other countries the number may start with "+" and use digits, spaces,
            // parentheses and hyphens, up to 20 characters in all. "+44 20 1234 5678" passes;
            // "44.20.1234" fails on the periods.
            ValidateTrue(!recipient.PhoneNumber.IsEmpty() && (recipient.Country.IsEmpty() || (!recipient.Country.IsEqual("US") && !recipient.Country.IsEqual("CA"))) && !recipient.PhoneNumber.IsMatch(@"^([+][\d\s\(\)-]{1,19}|[\d\s\(\)-]{1,20})$"),
                        "Please enter a valid phone number.", RecipientToField(nameof(recipient.PhoneNumber)));

            ValidateTrue(!recipient.Email.IsEmpty() && !recipient.Email.IsMatch(@"^(([A-Za-z0-9~!#$%^&*_+{}|?’=/`](\.|-|\+){0,1})+[A-Za-z0-9~!#$%^&*_+{}|?’=/`]|[A-Za-z0-9])\@([A-Za-z0-9])+((-){0,1}[A-Za-z0-9]+)+((\.){1}[A-Za-z0-9]+)+$"),
                        "Please enter a valid email.", RecipientToField(nameof(recipient.Email)));
        }

        /// <summary>
        /// When the condition is true, adds one failed result per field name passed, all with the
        /// same message. With no field names nothing is added even if the condition holds.
        /// </summary>
        private void ValidateTrue(bool trueExpression, string message, params string[] fields)
        {
            if (trueExpression)
            {
                foreach (string field in fields)
                {
                    _formErrors.Add(new ValidatorResult(false, message, field));
                }
            }
        }

        /// <summary>
        /// The mirror of ValidateTrue: records failures when the expression is false instead of
        /// true.
        /// </summary>
        private void ValidateFalse(bool falseExpression, string message, params string[] fields)
        {
            if (!falseExpression)
            {
                foreach (string field in fields)
                {
                    _formErrors.Add(new ValidatorResult(false, message, field));
                }
            }
        }

        /// <summary>
        /// Builds the list in a fixed order, one entry per property. Each PDF name carries a
        /// trailing "#". Values are read through the getters, so text arrives truncated and
        /// nullable flags and amounts stay null when unset.
        /// </summary>
        public List<FireFormPDF.FieldData> ToFieldData()
    {
      List<FireFormPDF.FieldData> fields = new List<FireFormPDF.FieldData>();

      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_name1#",
        Value = FILERS_name1
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_city_#",
        Value = FILERS_city_
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Select_Payer#",
        Value = Select_Payer
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_name2#",
        Value = FILERS_name2
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_state_#",
        Value = FILERS_state_
      }
      );
      // Flag1099MiscNec goes under "1099Misc_NEC#", which is separate from the "1099_misc_95#" and
      // "1099_nec_71#" checkboxes added further down.
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099Misc_NEC#",
        Value = Flag1099MiscNec
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_address_1#",
        Value = FILERS_address_1
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_country_#",
        Value = FILERS_country_
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_address2#",
        Value = FILERS_address2
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_zip_#",
        Value = FILERS_zip_
      }
      );
      // Takes the computed line, so the formatter runs once more here on each call.
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "FILERS_city_state_country_zip#",
        Value = FILERS_city_state_country_zip
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Employers_contact_person#",
        Value = Employers_contact_person
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Telephone_number#",
        Value = Telephone_number
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Email_address#",
        Value = Email_address
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Fax_number#",
        Value = Fax_number
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Employer_Identification_Number#",
        Value = Employer_Identification_Number
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Social_security_number#",
        Value = Social_security_number
      }
      );
      fields.Add(new FireFormPDF.FieldDataString()
      {
        Name = "Total_number_forms#",
        Value = Total_number_forms
      }
      );
      // Decimal amounts use FieldDataDecimal and keep null when unset rather than sending zero.
      fields.Add(new FireFormPDF.FieldDataDecimal()
      {
        Name = "Federal_tax_withheld#",
        Value = Federal_tax_withheld
      }
      );
      fields.Add(new FireFormPDF.FieldDataDecimal()
      {
        Name = "Total_amount_Form_1096#",
        Value = Total_amount_Form_1096
      }
      );
      // From here each checkbox pairs one flag with a PDF field name that does not follow the
      // property name, so a renamed property must keep its string name unchanged.
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "w_2g_32#",
        Value = FlagW2g
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1097_btc_50#",
        Value = Flag1097Btc
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1098_c_78#",
        Value = Flag1098C
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1098_81#",
        Value = Flag1098Box81
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1098_e_84#",
        Value = Flag1098E
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1098_f_03#",
        Value = Flag1098F
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1098_q_74#",
        Value = Flag1098Q
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1098_t_83#",
        Value = Flag1098T
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_a_80#",
        Value = Flag1099A
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_b_79#",
        Value = Flag1099B
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_c_85#",
        Value = Flag1099C
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_cap_73#",
        Value = Flag1099Capital
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_div_91#",
        Value = Flag1099Dividends
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_g_86#",
        Value = Flag1099G
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_int_92#",
        Value = Flag1099Interest
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_k_10#",
        Value = Flag1099K
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_ls_16#",
        Value = Flag1099LifeSettlement
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_ltc_93#",
        Value = Flag1099LongTermCare
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_misc_95#",
        Value = Flag1099Misc
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_nec_71#",
        Value = Flag1099Nec
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_oid_96#",
        Value = Flag1099Oid
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_patr_97#",
        Value = Flag1099Patronage
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_q_31#",
        Value = Flag1099Q
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_qa_1a#",
        Value = Flag1099Qa
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_r_98#",
        Value = Flag1099R
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_s_75#",
        Value = Flag1099S
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_sa_94#",
        Value = Flag1099Sa
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "1099_sb_43#",
        Value = Flag1099Sb
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "3921_25#",
        Value = Flag3921
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "3922_26#",
        Value = Flag3922
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "5498_28#",
        Value = Flag5498
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "5498_esa_72#",
        Value = Flag5498Esa
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "5498_qa_2a#",
        Value = Flag5498Qa
      }
      );
      fields.Add(new FireFormPDF.FieldDataBool()
      {
        Name = "5498_sa_27#",
        Value = Flag5498Sa
      }
      );
      // The list is built fresh on each call, so callers may change it freely.
      return fields;
    }
        
        
        /// <summary>
        /// Strips the underscore only when a digit follows it: "_1096" becomes "1096", while
        /// "_FILERS" and a lone "_" come back unchanged because the length check needs at least two
        /// characters.
        /// </summary>
        private string StripLeadingUnderscore(string value)
        {
            // Remove the leading underscore from our property name
            if(value.Length >= 2)
            {
                if (value[0] == '_' && Char.IsDigit(value[1]))
                {
                    return value.Substring(1);
                }
            }
            return value;
        }

        /// <summary>
        /// Empty and shared by all instances. StateFilingList copies it, so nothing outside this
        /// class can change its contents.
        /// </summary>
        private static readonly string[] StateFiling = new string[0];
    }
}
