// Stand-in for SQL Server Management Objects' Server and ServerConnection (SQL Server can't be had
// here): the install wizard's calls. The script runs on PostgreSQL through Npgsql, with the same
// connection string (Server=..;Database=..;User Id=..;Password=..).
using System.Data.SqlClient;
using Npgsql;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        private readonly string connectionString;

        public ServerConnection(SqlConnection sqlConnection)
        {
            connectionString = sqlConnection.ConnectionString;
        }

        /// <summary>Runs the whole script, its statements in order; returns the rows they touched.</summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sqlCommand, connection))
                    return command.ExecuteNonQuery();
            }
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public Server(Microsoft.SqlServer.Management.Common.ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
        }

        public Microsoft.SqlServer.Management.Common.ServerConnection ConnectionContext { get; private set; }
    }
}
