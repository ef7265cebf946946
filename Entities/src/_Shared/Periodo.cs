/*
 * One month and year held as two plain ints, with no range checks.
 */
namespace Entities._Shared
{
    public class Periodo
    {
        public int mes { get; set; }
        public int ano { get; set; }
    }
}
