using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace BelsaRio.InherentViscosity.Data.Contexts
{
    /// <summary>
    /// Registers the SQLite provider in code, so no machine-wide or DbProviderFactories config is
    /// needed. The connection string's providerName may be either invariant name.
    /// </summary>
    public class DataConfiguration : DbConfiguration
    {
        public DataConfiguration()
        {
            var providerServices = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", providerServices);
            SetProviderServices("System.Data.SQLite.EF6", providerServices);
        }
    }
}
