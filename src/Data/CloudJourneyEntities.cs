/*
 * Entity Framework context exposing the charges, criteria and result tables through the connection
 * string named CloudJourneyEntities.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace CloudJourneyApi.Data
{
    public class CloudJourneyEntities : DbContext
    {
        public CloudJourneyEntities()
            : base("name=CloudJourneyEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops a model from being built from these classes; the mapping must
            // come from the model the connection string names.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<CloudJourney_Charges> CloudJourney_Charges { get; set; }
        public virtual DbSet<CloudJourney_Criteria> CloudJourney_Criteria { get; set; }
        public virtual DbSet<CloudJourney_Result> CloudJourney_Result { get; set; }
    }
}
