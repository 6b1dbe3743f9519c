/*
 * Entity for a criterion with a decimal Weight, an integer analysis type and a display Order,
 * linked to its results.
 */
using System;
using System.Collections.Generic;

namespace CloudJourneyApi.Data
{
    public class CloudJourney_Criteria
    {
        public CloudJourney_Criteria()
        {
            // An empty set, so results can be added without a null check.
            this.CloudJourney_Result = new HashSet<CloudJourney_Result>();
        }

        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Weight { get; set; }
        public int TypeAnalysis { get; set; }
        public int Order { get; set; }

        public virtual ICollection<CloudJourney_Result> CloudJourney_Result { get; set; }
    }
}
