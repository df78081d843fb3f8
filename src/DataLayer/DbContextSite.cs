using Domain.Pi;
using Domain.Warehouse;
using Microsoft.EntityFrameworkCore;

namespace DataLayer;

public class DbContextSite : DbContext
{
    public DbContextSite(DbContextOptions<DbContextSite> options) : base(options)
    {
    }

    public DbSet<WarehouseSection> WarehouseSection { get; set; }
    public DbSet<Warehouse> Warehouse { get; set; }
    public DbSet<ContractingParty> ContractingParty { get; set; }
    public DbSet<WarehouseInItemDetails> WarehouseInItemDetails { get; set; }
    public DbSet<WarehouseOutItemDetails> WarehouseOutItemDetails { get; set; }
    public DbSet<PiProduct> PiProduct { get; set; }
    public DbSet<PiProductPackaging> PiProductPackaging { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<WarehouseSection>().HasOne(c => c.Parent).WithMany(c => c.Children)
            .HasForeignKey(c => c.ParentId);
    }
}
