// SQL Server stand-in: not SQL Server. These machines cannot run SQL Server, so this small server
// speaks enough TDS for System.Data.SqlClient on 127.0.0.1 and keeps the rows in SQLite.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Listens on a free port of 127.0.0.1, runs a T-SQL script at its start (batches split on GO
    /// lines) and serves each client connection with a <see cref="TdsSession"/>.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly SqliteDatabase _database;

        private SqlServerStandIn(string script)
        {
            _database = new SqliteDatabase();
            _database.RunScript(script);
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true, Name = "SQL Server stand-in" }.Start();
        }

        /// <summary>Starts a stand-in whose database is made by the T-SQL script at that path.</summary>
        public static SqlServerStandIn Start(string scriptPath)
        {
            return new SqlServerStandIn(File.ReadAllText(scriptPath));
        }

        /// <summary>A SqlClient connection string that reaches this stand-in.</summary>
        public string ConnectionString =>
            $"Data Source=127.0.0.1,{((IPEndPoint)_listener.LocalEndpoint).Port};User ID=standin;Password=;Pooling=false";

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => new TdsSession(client, _database).Run()) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _database.Dispose();
        }
    }
}
