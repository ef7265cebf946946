/*
 * Reads every tipo_localidade row, sorted by description, on a new MySQL connection per call. The
 * aliases give TipoLocalidade's property names, which Dapper maps by name, and an empty table
 * gives an empty list.
 */
using Dapper;
using System.Data;
using System.Collections.Generic;
using Entities._Shared;

namespace Repository._Shared
{
    public class TipoLocalidadeRepository
    {
        public IEnumerable<TipoLocalidade> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = @"SELECT codTipoLocalidade AS idTipoLocalidade,
                                     descricaoTipoLocalidade AS descricaoTipoLocalidade
                              FROM tipo_localidade
                              ORDER BY descricaoTipoLocalidade ASC";

                return connection.Query<TipoLocalidade>(query);
            }
        }
    }
}
