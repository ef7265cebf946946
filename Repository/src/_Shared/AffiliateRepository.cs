/*
 * Returns affiliates as id–name pairs from MySQL, choosing the table by a numeric kind, and can
 * narrow the consumo affiliates to the agencies tied to an advertiser. GetAgencias reads those
 * agency ids from a SQL Server database through the IVCBRASIL connection, and the two-argument
 * GetAffiliates feeds them into its MySQL filter. Columns are aliased key and value so Dapper can
 * build each KeyValuePair through its constructor.
 */
using System;
using Dapper;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Collections.Generic;
using Entities._Shared;

namespace Repository._Shared
{
    public class AffiliateRepository
    {
        public async Task<IEnumerable<KeyValuePair<int, string>>> GetAffiliates(int id)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = string.Empty;

                // Only ids 1 to 4 pick a query; any other id leaves query at its initial
                // string.Empty.
                switch (id)
                {
                    case 1:
                        /// Consumo
                        query = @"SELECT codFiliado as 'key',
                                           nomeFiliado as 'value'
                                    FROM filiado_consumo
                                    WHERE status = 'A'
                                    ORDER BY nomeFiliado ASC";
                        break;

                    // DISTINCT keeps one row per publisher even when the join finds several active
                    // websites for it.
                    case 2:
                        /// Web
                        query = @"SELECT DISTINCT  F.cod_editor as 'key',
                                            F.razao_social as 'value'
                                    FROM filiado_web F        
                                    INNER JOIN website W ON W.cod_editor = F.cod_editor                           
                                    WHERE W.flag_status = 'Y'
                                    ORDER BY F.razao_social ASC";
                        break;

                    case 3:
                        /// Impresso
                        query = @"SELECT codFiliado as 'key',
                                           nomeFiliado as 'value'
                                    FROM filiado_impresso
                                    WHERE status = 'A'
                                    ORDER BY nomeFiliado ASC";
                        break;

                    case 4:
                        // Filters by one fixed cod_editor instead of by status.
                        query = @"SELECT cod_editor as 'key',
                                        razao_social as 'value'
                                    FROM filiado_web
                                    WHERE cod_editor = 47
                                    ORDER BY razao_social ASC";
                        break;
                }

                return await connection.QueryAsync<KeyValuePair<int, string>>(query);
            }
        }

        public async Task<IEnumerable<KeyValuePair<int, string>>> GetAffiliates(int id, int idAnunciante)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // GetAgencias opens and closes its own SQL Server connection, separate from the
                // MySQL connection held here.
                IEnumerable<int> agencias = await GetAgencias(idAnunciante);

                // Dapper expands IN @agencias into one parameter per id, so ids 5 and 9 become IN
                // (@agencias1, @agencias2). An empty list takes the codFiliado = 0 branch instead,
                // so an advertiser with no agencies gets only an affiliate coded 0, if one exists.
                var validaAgenciasCliente = (agencias.Any() ? "AND codFiliado IN @agencias" : "AND codFiliado = 0");

                var query = @"SELECT codFiliado as 'key',
                                           nomeFiliado as 'value'
                                    FROM filiado_consumo
                                    WHERE status = 'A'
                                    " + validaAgenciasCliente + @"
                                    ORDER BY nomeFiliado ASC";

                return await connection.QueryAsync<KeyValuePair<int, string>>(query, new { agencias });
            }
        }

        public async Task<IEnumerable<int>> GetAgencias(int idAnunciante)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("IVCBRASIL"))
            {
                var query = @"
                    SELECT 
                        [IdAgencia]
                    FROM 
	                    [ivcbrasil].[dbo].[AnuncianteConta]
                    WHERE 
	                    [IdAnunciante] = @idAnunciante";

                // Yields one id per AnuncianteConta row for the advertiser, with repeats kept.
                return await connection.QueryAsync<int>(query, new { idAnunciante });
            }
        }
    }
}
