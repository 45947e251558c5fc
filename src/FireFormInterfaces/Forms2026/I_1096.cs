/*
 * Lists what a Form 1096 data object of the 2026 set exposes for storage: the filer's name,
 * address and contact fields, its identification numbers, two amounts, a count, and one nullable
 * flag for each form type the 1096 summarises. Amounts and flags are nullable, so a form can leave
 * them unset.
 */
namespace FireFormInterfaces.Forms2026
{
    /// <summary>The stored fields of Form 1096, tax year 2026.</summary>
    public interface I_1096
    {
        /// <summary>
        /// Has the same signature as IId.Id, though I_1096 does not extend IId.
        /// </summary>
        long Id { get; set; }

        string FILERS_name1 { get; set; }

        string FILERS_city_ { get; set; }

        string Select_Payer { get; set; }

        string FILERS_name2 { get; set; }

        string FILERS_state_ { get; set; }

        /// <summary>
        /// Declared alongside the separate Flag1099Misc and Flag1099Nec flags below.
        /// </summary>
        bool? Flag1099MiscNec { get; set; }

        string FILERS_address_1 { get; set; }

        string FILERS_country_ { get; set; }

        string FILERS_address2 { get; set; }

        string FILERS_zip_ { get; set; }

        string Employers_contact_person { get; set; }

        string Telephone_number { get; set; }

        string Email_address { get; set; }

        string Fax_number { get; set; }

        /// <summary>
        /// The example's payer takes its TinNumber from this field only, not from
        /// Social_security_number.
        /// </summary>
        string Employer_Identification_Number { get; set; }

        string Social_security_number { get; set; }

        /// <summary>
        /// Text, unlike the two decimal amounts.
        /// </summary>
        string Total_number_forms { get; set; }

        decimal? Federal_tax_withheld { get; set; }

        decimal? Total_amount_Form_1096 { get; set; }

        bool? FlagW2g { get; set; }

        bool? Flag1097Btc { get; set; }

        bool? Flag1098C { get; set; }

        bool? Flag1098Box81 { get; set; }

        bool? Flag1098E { get; set; }

        bool? Flag1098F { get; set; }

        bool? Flag1098Q { get; set; }

        bool? Flag1098T { get; set; }

        bool? Flag1099A { get; set; }

        bool? Flag1099B { get; set; }

        bool? Flag1099C { get; set; }

        bool? Flag1099Capital { get; set; }

        bool? Flag1099Dividends { get; set; }

        bool? Flag1099G { get; set; }

        bool? Flag1099Interest { get; set; }

        bool? Flag1099K { get; set; }

        bool? Flag1099LifeSettlement { get; set; }

        bool? Flag1099LongTermCare { get; set; }

        bool? Flag1099Misc { get; set; }

        bool? Flag1099Nec { get; set; }

        bool? Flag1099Oid { get; set; }

        bool? Flag1099Patronage { get; set; }

        bool? Flag1099Q { get; set; }

        bool? Flag1099Qa { get; set; }

        bool? Flag1099R { get; set; }

        bool? Flag1099S { get; set; }

        bool? Flag1099Sa { get; set; }

        bool? Flag1099Sb { get; set; }

        bool? Flag3921 { get; set; }

        bool? Flag3922 { get; set; }

        bool? Flag5498 { get; set; }

        bool? Flag5498Esa { get; set; }

        bool? Flag5498Qa { get; set; }

        bool? Flag5498Sa { get; set; }
    }
}
