/*
 * Returns a fixed list of two sale types, "Gratuita" with id 5 and then "Paga" with id 4, without
 * querying any database.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Dapper;
using Entities._Shared;

namespace Repository.Controladas
{
    public class TipoVendaRepository
    {
        /// <summary>
        /// A new list is built on each call, so a caller can change it without affecting later
        /// calls.
        /// </summary>
        public IEnumerable<Entities._Shared.TipoVenda> Get()
        {
            return new List<TipoVenda>() {
                new TipoVenda() { idTipoVenda = 5, descricaoTipoVenda = "Gratuita" },
                new TipoVenda() { idTipoVenda = 4, descricaoTipoVenda = "Paga" }
            };
        }
    }
}
