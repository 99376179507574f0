/*
 * Maps the collection entities and two DTO row types to EF Core tables, and wraps the context's
 * transaction calls. A caller begins a transaction, changes tracked entities, then calls
 * CommitTransactionAsync. That method saves and commits; on an exception it rolls back and
 * rethrows. RollbackTransactionAsync may also be called directly and does nothing when no
 * transaction is open.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Dtos;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Infrastructure.Persistence.Contexts
{
    /// <summary>
    /// The collection database. The transaction members work on the one transaction the context
    /// holds at a time; CommitTransactionAsync saves first and returns the rows saved.
    /// </summary>
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// With no ToTable call, each set's name becomes its table name, so CollectionAgencys and
        /// CollectionBankBranchs are the table names exactly as spelled.
        /// </summary>
        public DbSet<CollectionReport> CollectionReports { get; set; }
        public DbSet<CollectionReportModification> CollectionReportModifications { get; set; }
        public DbSet<CollectionSplittedReport> CollectionSplittedReport { get; set; }
        public DbSet<CollectionReportNormalisation> CollectionReportNormalisations { get; set; }
        public DbSet<CollectionReportNormalInternalDto> CollectionReportNormal { get; set; }
        public DbSet<TransactionsPulledDetail> TransactionsPulledDetails { get; set; }
        public DbSet<BlacklistedWord> BlacklistedWords { get; set; }
        public DbSet<CollectionAgency> CollectionAgencys { get; set; }
        public DbSet<CollectionRevenue> CollectionRevenues { get; set; }
        public DbSet<PaymentOnlineRevenueException> PaymentOnlineRevenueExceptions { get; set; }
        public DbSet<PaymentProviderAgencyException> PaymentProviderAgencyExceptions { get; set; }
        public DbSet<Merchant> Merchant { get; set; }
        public DbSet<PostedTransactionError> PostedTransactionError { get; set; }
        public DbSet<CollectionBank> CollectionBanks { get; set; }
        public DbSet<CollectionBankBranch> CollectionBankBranchs { get; set; }
        public DbSet<PaymentMethod> PaymentMethods { get; set; }
        public DbSet<RoadTaxesRecord> RoadTaxesRecords { get; set; }
        public DbSet<RoadTaxesTransactionDetails> RoadTaxesTransactionDetail { get; set; }
        public DbSet<RoadTaxesRevenue> RoadTaxesRevenues { get; set; }
        public DbSet<AutoRegRoadTaxInfo> AutoRegRoadTaxInfo { get; set; }
        public DbSet<FRSCVehicleOwnership> FRSCVehicleOwnership { get; set; }
        public DbSet<OnlinePaymentDetails> OnlinePayments { get; set; }
        public DbSet<Collection> Collections { get; set; }
        public DbSet<RevenueHead> RevenueHeads { get; set; }
        public DbSet<RevenueSubHead> RevenueSubHeads { get; set; }
        public DbSet<VWCollectionTypesWithRevenue> VWCollectionTypesWithRevenues { get; set; }

        /// <summary>
        /// Behaves the same as SaveChangesAsync. Outside a transaction begun here, each call saves
        /// in its own database transaction.
        /// </summary>
        public Task<int> SaveChangeAsync(CancellationToken cancellationToken = default)
        {
            return SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// The transaction stays on the context's connection until it is committed or rolled back.
        /// EF Core throws if one is already open, so calls do not nest.
        /// </summary>
        public async Task BeginTransactionAsync(CancellationToken cancellationToken = default)
        {
            await Database.BeginTransactionAsync(cancellationToken);
        }

        public async Task<int> CommitTransactionAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Saving before the commit puts the pending tracked changes inside the open
                // transaction. Committing first would end the transaction and leave those changes
                // to save on their own.
                var result = await SaveChangesAsync(cancellationToken);
                await Database.CommitTransactionAsync(cancellationToken);
                return result;
            }
            catch
            {
                // Undoes everything done since BeginTransactionAsync; the original exception is
                // then rethrown to the caller.
                await RollbackTransactionAsync(cancellationToken);
                throw;
            }
        }

        public async Task RollbackTransactionAsync(CancellationToken cancellationToken = default)
        {
            // The check makes a rollback after the transaction has ended, or when none was begun,
            // do nothing instead of throwing.
            if (Database.CurrentTransaction != null)
            {
                await Database.RollbackTransactionAsync(cancellationToken);
            }
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // The projects compile with nullable annotations, which would make every string column
            // NOT NULL; the columns are nullable, as the code stores nulls in them.
            configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));
        }

        /// <summary>
        /// Adds mappings that conventions cannot infer. The database computes PaymentBalance:
        /// Amount 1000 with AmountUsed 250 gives 750, and a null Amount with AmountUsed 200 gives
        /// -200. EF reads that value back and never writes it.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // What is left of a payment after the amounts applied against it.
            modelBuilder.Entity<CollectionReport>()
                .Property(x => x.PaymentBalance)
                .HasComputedColumnSql("COALESCE(Amount, 0) - AmountUsed");

            // These two row types are DTOs with no key member, so they get a generated key column.
            modelBuilder.Entity<OnlinePaymentDetails>(entity =>
            {
                // Id is a shadow property: it exists in the model but not on the class, so it is
                // reached only through the change tracker. As an int key it gets store-generated
                // values by convention.
                entity.Property<int>("Id");
                entity.HasKey("Id");
            });
            modelBuilder.Entity<CollectionReportNormalInternalDto>(entity =>
            {
                // Names the table and schema explicitly instead of taking the DbSet name.
                entity.ToTable("CollectionReportNormal", "Collection");
                entity.Property<int>("Id");
                entity.HasKey("Id");
                // These members are kept out of the model, so EF builds no columns or
                // relationships for them.
                entity.Ignore("CollectionReport");
                entity.Ignore("CollectionReportNormalSplit");
            });
        }
    }
}
