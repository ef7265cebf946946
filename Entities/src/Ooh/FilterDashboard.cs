/*
 * The requesting user plus a month and a year, both held as text.
 */
using Entities._Shared;

namespace Entities.Ooh
{
    public class FilterDashboard
    {
        public User User { get; set; }
        public string Mes { get; set; }
        public string Ano { get; set; }
    }
}
