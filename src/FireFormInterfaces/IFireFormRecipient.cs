/*
 * Lists the recipient fields that validation reads. Unlike IFireFormPayer, it splits the name into
 * first, middle and last name plus a suffix, and it has one street line.
 */
namespace FireFormInterfaces
{
    /// <summary>The recipient of a form; Form1096.Validate checks these fields.</summary>
    public interface IFireFormRecipient
    {
        string TinNumber { get; }

        string FirstName { get; }

        string MiddleName { get; }

        string LastName { get; }

        string Suffix { get; }

        string StreetAddress1 { get; }

        string City { get; }

        string State { get; }

        string Country { get; }

        string PostalCode { get; }

        string PhoneNumber { get; }

        string Email { get; }
    }
}
