/*
 * The EF Core context: it is built from the options passed in, holds the client sets, and sets up
 * the model that the other partial files add to. OnModelCreating registers two keyless raw-SQL
 * result types and one database function, then applies every IEntityTypeConfiguration found in
 * this assembly.
 */
using Microsoft.EntityFrameworkCore;
using Model.ClientSection;
using Model.ClientUserSection;

namespace Model
{
    // One partial class, one file a section (SqlContext.<Section>.cs); entity settings that the
    // conventions don't give stand in IEntityTypeConfiguration classes beside the entities.
    public partial class SqlContext : DbContext
    {
        /// <summary>
        /// The provider and connection come from the options passed in.
        /// </summary>
        public SqlContext(DbContextOptions<SqlContext> options) : base(options) { }

        public DbSet<SqlScriptModel> SqlScriptModel { get; set; }
        public DbSet<SqlIntFunctionModel> SqlIntFunctionModel { get; set; }

        public DbSet<Client> Clients { get; set; }
        public DbSet<ClientConfiguration> ClientConfigurations { get; set; }
        public DbSet<ClientBranch> ClientBranches { get; set; }
        public DbSet<ClientStock> ClientStocks { get; set; }
        public DbSet<ClientLocker> ClientLockers { get; set; }
        public DbSet<ClientUserClientStock> ClientUserClientStocks { get; set; }
        public DbSet<ClientUserClientBranch> ClientUserClientBranches { get; set; }
        public DbSet<ClientUserClientLocker> ClientUserClientLockers { get; set; }
        public DbSet<ClientCurrency> ClientCurrencies { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // ToView(null) maps these types to no table or view, so migrations skip them and they
            // can only be read through raw SQL queries.
            modelBuilder.Entity<SqlScriptModel>().HasNoKey().ToView(null);
            modelBuilder.Entity<SqlIntFunctionModel>().HasNoKey().ToView(null);
            // Lets LINQ calls to CustomDBFunction.ReplaceAndLower translate to a database function
            // of the same name. The ! assumes the method exists; if it doesn't, model building
            // throws.
            modelBuilder.HasDbFunction(typeof(CustomDBFunction).GetMethod(nameof(CustomDBFunction.ReplaceAndLower))!).HasName(nameof(CustomDBFunction.ReplaceAndLower));
            // Runs last, so these classes override anything set above for the same entity. A new
            // configuration class in this assembly takes effect without being registered.
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(SqlContext).Assembly);
        }
    }
}
