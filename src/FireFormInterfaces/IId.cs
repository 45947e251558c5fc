namespace FireFormInterfaces
{
    /// <summary>An object stored under a numeric Id.</summary>
    public interface IId
    {
        long Id { get; set; }
    }
}
