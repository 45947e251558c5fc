namespace FireFormInterfaces
{
    /// <summary>A recipient that may be a business, named by its business name.</summary>
    public interface IFireFormRecipientBusinessName
    {
        string BusinessName { get; }
    }
}
