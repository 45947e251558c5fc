using System;

namespace FireFormInterfaces
{
    /// <summary>The outcome of a database operation; a failure carries its exception and SQL.</summary>
    public class DatabaseOperationResult
    {
        public DatabaseOperationResult(bool success)
        {
            Success = success;
        }

        public DatabaseOperationResult(bool success, Exception exception, string sql)
        {
            Success = success;
            Exception = exception;
            Sql = sql;
        }

        public bool Success { get; }

        public Exception Exception { get; }

        public string Sql { get; }
    }
}
