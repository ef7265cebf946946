/*
 * A named series of int data points; the constructor starts Data as an empty list.
 */
using System.Collections.Generic;

namespace Entities.Ooh
{
    public class Chart
    {
        public Chart()
        {
            Data = new List<int>();
        }

        public string Name { get; set; }
        public List<int> Data { get; set; }
    }
}
