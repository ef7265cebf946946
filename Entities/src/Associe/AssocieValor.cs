/*
 * Bundles two float man-hour rates with three lists of the Entities.Revenue types. The constructor
 * starts each list empty rather than null, so callers can add to the lists straight away.
 */
using System.Collections.Generic;
using Entities.Revenue;

namespace Entities.Associe
{
    public class AssocieValor
    {
        public AssocieValor()
        {
            CompanyRangeMetric = new List<CompanyRangeMetric>();
            CompanyRangeVehicle = new List<CompanyRangeVehicle>();
            CompanyContribution = new List<CompanyContribution>();
        }

        public float ManHour { get; set; }
        public float ManHourSpecial { get; set; }
        public List<CompanyRangeMetric> CompanyRangeMetric { get; set; }
        public List<CompanyRangeVehicle> CompanyRangeVehicle { get; set; }
        public List<CompanyContribution> CompanyContribution { get; set; }
    }
}
