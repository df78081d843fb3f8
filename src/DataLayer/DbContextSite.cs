using Domain;
using Domain.Pi;
using Domain.Warehouse;
using Microsoft.EntityFrameworkCore;

namespace DataLayer;

public class DbContextSite : DbContext
{
    public DbContextSite(DbContextOptions<DbContextSite> options) : base(options)
    {
    }

    public DbSet<User> User { get; set; }
    public DbSet<ConnectionsSms> ConnectionsSms { get; set; }
    public DbSet<SmsSendAuto> SmsSendAuto { get; set; }
    public DbSet<MemberNewsLettersSms> MemberNewsLettersSms { get; set; }
    public DbSet<ConnectionsMail> ConnectionsMail { get; set; }
    public DbSet<MailSendAuto> MailSendAuto { get; set; }
    public DbSet<MemberNewsLettersMail> MemberNewsLettersMail { get; set; }
    public DbSet<UserBrowserNotifications> UserBrowserNotifications { get; set; }
    public DbSet<BrowserNotifications> BrowserNotifications { get; set; }
    public DbSet<WarehouseSection> WarehouseSection { get; set; }
    public DbSet<Warehouse> Warehouse { get; set; }
    public DbSet<ContractingParty> ContractingParty { get; set; }
    public DbSet<WarehouseInItemDetails> WarehouseInItemDetails { get; set; }
    public DbSet<WarehouseOutItemDetails> WarehouseOutItemDetails { get; set; }
    public DbSet<PiProduct> PiProduct { get; set; }
    public DbSet<PiProductPackaging> PiProductPackaging { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<User>().HasOne(c => c.Administrator).WithOne().HasForeignKey<Administrator>(c => c.Id);
        modelBuilder.Entity<User>().HasOne(c => c.Personnel).WithOne().HasForeignKey<Personnel>(c => c.Id);
        modelBuilder.Entity<WarehouseSection>().HasOne(c => c.Parent).WithMany(c => c.Children)
            .HasForeignKey(c => c.ParentId);
    }
}
