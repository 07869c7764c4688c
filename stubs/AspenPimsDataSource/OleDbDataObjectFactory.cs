// Stand-in for AspenPimsDataSource.OleDbDataObjectFactory. PIMS hands it an OleDb connection string
// ("Provider=...;Data Source=<results database>"); OleDb is not implemented on Mono, so the database is a SQLite
// file and the connection a Mono.Data.Sqlite one. The provider part is dropped; a missing database is not created.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace AspenPimsDataSource
{
    public class OleDbDataObjectFactory : AbsractDataObjectFactory
    {
        public override IDbConnection CreateDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            builder.Remove("Provider");
            builder["FailIfMissing"] = "True";
            return new SqliteConnection(builder.ConnectionString);
        }
    }
}
