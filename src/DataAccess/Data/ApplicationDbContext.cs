using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;

namespace DorveLia_DataAccess.Data
{
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        public DbSet<User> Users => Set<User>();
        public DbSet<Order> Orders => Set<Order>();
        public DbSet<OrderItem> OrderItems => Set<OrderItem>();
        public DbSet<PaymentTransaction> PaymentTransactions => Set<PaymentTransaction>();
        public DbSet<Product> Products => Set<Product>();
        public DbSet<State> States => Set<State>();
        public DbSet<NewsArticle> NewsArticles => Set<NewsArticle>();
        public DbSet<ShippingAddress> ShippingAddresses => Set<ShippingAddress>();
        public DbSet<ErrorLog> ErrorLogs => Set<ErrorLog>();

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // SQLite has no decimal type and cannot sum one; amounts are stored as REAL.
            configurationBuilder.Properties<decimal>().HaveConversion<double>();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>().HasIndex(u => u.MobileNumber).IsUnique();
            modelBuilder.Entity<Order>().HasIndex(o => o.OrderNumber).IsUnique();
            modelBuilder.Entity<PaymentTransaction>().HasKey(t => t.TransactionId);
            modelBuilder.Entity<PaymentTransaction>().HasIndex(t => t.CcAvenueOrderId).IsUnique();
            modelBuilder.Entity<ShippingAddress>().HasKey(a => a.AddressId);
            modelBuilder.Entity<NewsArticle>().HasKey(a => a.ArticleId);

            // The states and union territories of India with their GST state codes.
            var states = new[]
            {
                ("01", "Jammu and Kashmir"), ("02", "Himachal Pradesh"), ("03", "Punjab"), ("04", "Chandigarh"),
                ("05", "Uttarakhand"), ("06", "Haryana"), ("07", "Delhi"), ("08", "Rajasthan"),
                ("09", "Uttar Pradesh"), ("10", "Bihar"), ("11", "Sikkim"), ("12", "Arunachal Pradesh"),
                ("13", "Nagaland"), ("14", "Manipur"), ("15", "Mizoram"), ("16", "Tripura"),
                ("17", "Meghalaya"), ("18", "Assam"), ("19", "West Bengal"), ("20", "Jharkhand"),
                ("21", "Odisha"), ("22", "Chhattisgarh"), ("23", "Madhya Pradesh"), ("24", "Gujarat"),
                ("26", "Dadra and Nagar Haveli and Daman and Diu"), ("27", "Maharashtra"), ("29", "Karnataka"),
                ("30", "Goa"), ("31", "Lakshadweep"), ("32", "Kerala"), ("33", "Tamil Nadu"),
                ("34", "Puducherry"), ("35", "Andaman and Nicobar Islands"), ("36", "Telangana"),
                ("37", "Andhra Pradesh"), ("38", "Ladakh")
            };
            modelBuilder.Entity<State>().HasData(states.Select((s, i) => new State { StateId = i + 1, StateCode = s.Item1, StateName = s.Item2 }));
        }
    }
}
