/*
 * One metric range row with the metric name, its value and two man-hour rates, as RevenueCommon
 * reads it.
 */
namespace Entities.Revenue
{
    public class CompanyRangeMetric
    {
        public string Metric { get; set; }
        public float Value { get; set; }
        public float ManHour { get; set; }
        public float ManHourSpecial { get; set; }
    }
}
