// Stand-in for AspenPimsDataSource.AbstractPimsDataSrc: a data source over the PIMS results database.
// ReadData runs the source's select statement on the open connection into a table named by GetTableName;
// GetDataTable hands it out, or null when the read failed.
using System.Data;

namespace AspenPimsDataSource
{
    public abstract class AbstractPimsDataSrc
    {
        protected AbsractDataObjectFactory DataObjectFactory { get; private set; }
        protected IDbConnection DbConnection { get; private set; }
        private DataTable dataTable;

        protected AbstractPimsDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection)
        {
            DataObjectFactory = dataObjectFactory;
            DbConnection = dbConnection;
        }

        public abstract string GetSelectSQL();

        public abstract string GetTableName();

        public void ReadData()
        {
            dataTable = null;
            try
            {
                using (IDbCommand command = DbConnection.CreateCommand())
                {
                    command.CommandText = GetSelectSQL();
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        DataTable table = new DataTable(GetTableName());
                        table.Load(reader);
                        dataTable = table;
                    }
                }
            }
            catch (System.Data.Common.DbException)
            {
            }
        }

        public DataTable GetDataTable()
        {
            return dataTable;
        }
    }
}
