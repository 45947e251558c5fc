namespace FireFormInterfaces
{
    /// <summary>A payer that may be a person, named by first and last name.</summary>
    public interface IFireFormPayerNames
    {
        string FirstName { get; }

        string LastName { get; }
    }
}
