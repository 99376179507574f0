/*
 * EF Core context for the revenue database, holding one table set of collection reports. Program
 * registers it with the RevenueConnection string, and DatabaseSetup creates its tables from this
 * model at startup.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Infrastructure.Persistence.Contexts
{
    /// <summary>
    /// The revenue (destination receipt) database.
    /// </summary>
    public class ValmefenRevenueDbContext : DbContext
    {
        public ValmefenRevenueDbContext(DbContextOptions<ValmefenRevenueDbContext> options) : base(options)
        {
        }

        public DbSet<tblCollectionReport> tblCollectionReports { get; set; }

        /// <summary>
        /// Forwards to DbContext.SaveChangesAsync, which returns the number of state entries
        /// written to the database.
        /// </summary>
        public Task<int> SaveChangeAsync(CancellationToken cancellationToken = default)
        {
            return SaveChangesAsync(cancellationToken);
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // String columns stay nullable although the project compiles with nullable annotations.
            configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));
        }
    }
}
