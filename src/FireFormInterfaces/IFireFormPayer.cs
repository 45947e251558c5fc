namespace FireFormInterfaces
{
    /// <summary>The payer (filer) of a form; Form1096.Validate checks these fields.</summary>
    public interface IFireFormPayer
    {
        string TinNumber { get; }

        string Name { get; }

        string StreetAddress { get; }

        string City { get; }

        string State { get; }

        string Country { get; }

        string PostalCode { get; }

        string PhoneNumber { get; }

        string Email { get; }
    }
}
