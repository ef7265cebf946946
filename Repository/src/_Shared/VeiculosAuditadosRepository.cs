/*
 * Lists each publication that has at least one gra_dados_gratuito_planner row with auditado set,
 * sorted by name, on a new MySQL connection per call.
 */
using Dapper;
using System.Data;
using System.Collections.Generic;
using Entities._Shared;

namespace Repository._Shared
{
    /// <summary>
    /// Publications that have audited data, as the print certificates read them.
    /// </summary>
    public class VeiculosAuditadosRepository
    {
        public IEnumerable<VeiculosAuditados> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // DISTINCT is needed because the join yields one row for each matching planner
                // row, so a publication with many audited rows would otherwise repeat.
                var query = @"SELECT DISTINCT
                                     P.codPublicacao AS idVeiculosAuditados,
                                     P.nomePublicacao AS descricaoVeiculosAuditados
                              FROM gra_dados_gratuito_planner G
                              INNER JOIN publicacao P ON P.codPublicacao = G.idPublicacao
                              WHERE G.auditado IS NOT NULL
                              ORDER BY P.nomePublicacao ASC";

                return connection.Query<VeiculosAuditados>(query);
            }
        }
    }
}
