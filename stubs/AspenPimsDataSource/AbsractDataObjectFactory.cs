// Stand-in for AspenPimsDataSource.AbsractDataObjectFactory (spelt as PIMS spells it): creates database connections.
using System.Data;

namespace AspenPimsDataSource
{
    public abstract class AbsractDataObjectFactory
    {
        public abstract IDbConnection CreateDbConnection(string connectionString);
    }
}
