/*
 * A period, a list of vehicle ids and a permission, all starting null.
 */
using System.Collections.Generic;

namespace Entities._Shared
{
    public class Filtros
    {
        public Periodo periodo { get; set; }
        public List<int> idsVeiculos { get; set; }
        public Permissao permissao { get; set; }
    }
}
