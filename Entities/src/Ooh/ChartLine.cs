/*
 * Series names with their Chart series; SerieData starts empty, while SerieName stays null until
 * set.
 */
using System.Collections.Generic;

namespace Entities.Ooh
{
    public class ChartLine
    {
        public ChartLine()
        {
            SerieData = new List<Chart>();
        }

        public string[] SerieName { get; set; }
        public List<Chart> SerieData { get; set; }
    }
}
