// Stand-in for SQL Server that runs on SQLite: the EF Core UseSqlServer call hands the
// (SQLite) connection string on to UseSqlite.
namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString) =>
            optionsBuilder.UseSqlite(connectionString);

        public static DbContextOptionsBuilder<TContext> UseSqlServer<TContext>(this DbContextOptionsBuilder<TContext> optionsBuilder, string connectionString)
            where TContext : DbContext =>
            optionsBuilder.UseSqlite(connectionString);
    }
}
