/*
 * Lists the filiado_consumo rows with status 'A', sorted by name, on a new MySQL connection per
 * call. Column aliases map code and name onto Agencia's properties.
 */
using Dapper;
using System.Data;
using System.Collections.Generic;
using Entities._Shared;

namespace Repository._Shared
{
    public class AgenciasRepository
    {
        public IEnumerable<Agencia> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = @"SELECT codFiliado AS idAgencia,
                                     nomeFiliado AS descricaoAgencia
                              FROM filiado_consumo
                              WHERE status = 'A'
                              ORDER BY nomeFiliado ASC";

                return connection.Query<Agencia>(query);
            }
        }
    }
}
