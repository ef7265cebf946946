/*
 * A vehicle name with its highest range value, as RevenueCommon reads it.
 */
namespace Entities.Revenue
{
    public class CompanyRangeVehicle
    {
        public string Vehicle { get; set; }
        public float Value { get; set; }
    }
}
