using System;
using System.IO;
using Application;
using Dapper;
using Microsoft.Extensions.Configuration;
using System.Data.SqlClient;

namespace Infrastructure.Persistence.Contexts
{
    public static class DatabaseSetup
    {
        /// <summary>
        /// Creates the databases from the EF model, then runs the T-SQL scripts of Schema/ for what
        /// EF cannot make: the stored procedures on the default database, the log table on the logs
        /// database.
        /// </summary>
        public static void EnsureCreated(ApplicationDbContext context, ValmefenRevenueDbContext revenueContext, IConfiguration configuration)
        {
            var appSettings = configuration.GetSection("AppSettings").Get<AppSettings>();
            context.Database.EnsureCreated();
            revenueContext.Database.EnsureCreated();
            foreach (var script in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Schema"), "*.sql"))
            {
                var connectionName = Path.GetFileName(script).StartsWith("Logs.") ? appSettings.DMPSLOGEVENTSConnection : appSettings.DefaultConnection;
                using var connection = new SqlConnection(configuration.GetConnectionString(connectionName));
                connection.Execute(File.ReadAllText(script));
            }
        }
    }
}
