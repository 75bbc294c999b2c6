/*
 * Entity Framework context over a SQL Server Compact database, with one DbSet per entity for
 * queries and saves. Its model and connection come from the configuration entry named bikesEntity,
 * not from the classes.
 */
namespace BikeGuard.Core.Database
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.SqlServerCe;
    
    public class bikesEntity : DbContext
    {
        /// <summary>
        /// Rewrites the connection string the base resolved so MaxDatabaseSize, in megabytes,
        /// equals dbSize; for example 512 lets the file grow to 512 MB. It must run before any
        /// query opens the connection.
        /// </summary>
        public bikesEntity(int dbSize)
            : base("name=bikesEntity")
        {
            SqlCeConnectionStringBuilder csBuilder = new SqlCeConnectionStringBuilder(Database.Connection.ConnectionString);
            csBuilder.MaxDatabaseSize = dbSize;
            Database.Connection.ConnectionString = csBuilder.ConnectionString;
        }

        public bikesEntity()
            : base("name=bikesEntity")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model from these classes, so
            // the context works only with the mapping named in configuration.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<BikeForks> BikeForks { get; set; }
        public DbSet<BikeGears> BikeGears { get; set; }
        public DbSet<Bikes> Bikes { get; set; }
        public DbSet<BikeStates> BikeStates { get; set; }
        public DbSet<BikeTypes> BikeTypes { get; set; }
        public DbSet<Manufacturers> Manufacturers { get; set; }
        public DbSet<Owners> Owners { get; set; }
        public DbSet<Steals> Steals { get; set; }
        public DbSet<Users> Users { get; set; }
        public DbSet<Photos> Photos { get; set; }
        public DbSet<BikeBrakes> BikeBrakes { get; set; }
        public DbSet<Settings> Settings { get; set; }
        public DbSet<BikeFrames> BikeFrames { get; set; }
        public DbSet<BikeSizes> BikeSizes { get; set; }
        public DbSet<StateProps> StateProps { get; set; }
        public DbSet<Sync> Sync { get; set; }
        public DbSet<Logs> Logs { get; set; }
        public DbSet<UserSettings> UserSettings { get; set; }
        public DbSet<KindCodes> KindCodes { get; set; }
        public DbSet<ManufacturerKinds> ManufacturerKinds { get; set; }
        public DbSet<Countries> Countries { get; set; }
        public DbSet<CodeTypes> CodeTypes { get; set; }
        public DbSet<AvailableCodeTypes> AvailableCodeTypes { get; set; }
    }
}
