using System.Data.SqlClient;

namespace FireFormInterfaces
{
    /// <summary>
    /// The connection, and the transaction if there is one, that the caller hands to the database
    /// operations.
    /// </summary>
    public interface IDatabaseConnection
    {
        SqlConnection Connection { get; }

        /// <summary>May be null when the operations run without a transaction.</summary>
        SqlTransaction Transaction { get; }
    }
}
