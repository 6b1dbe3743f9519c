/*
 * Entity pairing one criterion with one charge and an integer Value, reachable through both
 * navigation properties.
 */
using System;

namespace CloudJourneyApi.Data
{
    public class CloudJourney_Result
    {
        public Guid Id { get; set; }
        public Guid IdCriteria { get; set; }
        public Guid IdCharges { get; set; }
        public int Value { get; set; }

        public virtual CloudJourney_Charges CloudJourney_Charges { get; set; }
        public virtual CloudJourney_Criteria CloudJourney_Criteria { get; set; }
    }
}
