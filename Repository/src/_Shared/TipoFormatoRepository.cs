using System.Collections.Generic;
using Entities._Shared;

namespace Repository._Shared
{
    /// <summary>
    /// The formats are a fixed list, with the ids that the discrimination SQL gives.
    /// </summary>
    public class TipoFormatoRepository
    {
        public IEnumerable<TipoFormato> Get()
        {
            return new List<TipoFormato>() {
                new TipoFormato() { idTipoFormato = 1, descricaoTipoFormato = "Impresso" },
                new TipoFormato() { idTipoFormato = 2, descricaoTipoFormato = "Digital" }
            };
        }
    }
}
