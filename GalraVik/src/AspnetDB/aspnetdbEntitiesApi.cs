/*
 * Entity Framework context that exposes the membership and user tables through an existing
 * database-first model.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace GalraVik.AspnetDB
{
  public class aspnetdbEntitiesApi : DbContext
  {
    public aspnetdbEntitiesApi()
      : base("name=aspnetdbEntitiesApi")
    {
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
      // Blocks code-first model building, so the mapping must come from the model named in the
      // connection string.
      throw new UnintentionalCodeFirstException();
    }

    public DbSet<aspnet_Membership> aspnet_Membership { get; set; }
    public DbSet<aspnet_Users> aspnet_Users { get; set; }
  }
}
