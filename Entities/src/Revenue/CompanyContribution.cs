/*
 * One contribution code with its description and float value, as RevenueCommon reads it.
 */
namespace Entities.Revenue
{
    public class CompanyContribution
    {
        public int Contribution { get; set; }
        public string Description { get; set; }
        public float Value { get; set; }
    }
}
