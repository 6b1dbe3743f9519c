/*
 * Carrier pairing a list of results with a list of charges.
 */
using System.Collections.Generic;

namespace CloudJourneyApi.Data
{
    public class ResultOperation
    {
        public List<CloudJourney_Result> Results { get; set; }
        public List<CloudJourney_Charges> Charges { get; set; }
    }
}
