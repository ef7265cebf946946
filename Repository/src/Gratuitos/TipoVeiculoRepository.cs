/*
 * Lists vehicle types from the tipo_publicacao table in MySQL as TipoVeiculo objects, removing the
 * text 'Gratuitas - Ambiente ' from each description. Get returns all of them and Get(id) returns
 * one by code. Post returns only types with at least one publication that has planner rows in the
 * filter's month and year. Each method uses its own connection.
 */
using Entities._Shared;
using System.Linq;
using Dapper;
using System.Data;
using System.Collections.Generic;
using Entities.Gratuitos;

namespace Repository.Gratuitos
{
    public class TipoVeiculoRepository
    {
        public IEnumerable<TipoVeiculo> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // REPLACE strips every occurrence of the prefix, so 'Gratuitas - Ambiente X' comes
                // back as 'X', and descriptions without it pass through unchanged. The ORDER BY
                // sorts on the raw column rather than the stripped alias, so the order follows the
                // full original descriptions.
                var query = @" SELECT DISTINCT SQL_CACHE 
                        TP.codTipoPublicacao AS idTipoVeiculo, 
                        REPLACE(TP.descricaoCodTipoPublicacao, 'Gratuitas - Ambiente ', '') AS descricaoTipoVeiculo
                    FROM 
                        tipo_publicacao TP                          
                    ORDER BY
                        TP.descricaoCodTipoPublicacao;";

                return connection.Query<TipoVeiculo>(query);
            }
        }

        public TipoVeiculo Get(int id)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = $@" SELECT DISTINCT SQL_CACHE 
                        TP.codTipoPublicacao AS idTipoVeiculo, 
                        REPLACE(TP.descricaoCodTipoPublicacao, 'Gratuitas - Ambiente ', '') AS descricaoTipoVeiculo
                    FROM 
                        tipo_publicacao TP      
                    WHERE 
                        TP.codTipoPublicacao = @id;";

                // Returns null when the code matches nothing.
                return connection.Query<TipoVeiculo>(query, new { id }).FirstOrDefault();
            }
        }

        public IEnumerable<TipoVeiculo> Post(Filtros filtros)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // The path runs from type to publicacao to planner rows, so a type is included
                // only through its publications. DISTINCT removes the repeats from both
                // one-to-many joins.
                var query = $@" SELECT DISTINCT SQL_CACHE 
                        TP.codTipoPublicacao AS idTipoVeiculo, 
                        REPLACE(TP.descricaoCodTipoPublicacao, 'Gratuitas - Ambiente ', '') AS descricaoTipoVeiculo
                    FROM 
                        tipo_publicacao TP      
                    INNER JOIN     
                        publicacao P ON P.codTipoPublicacao = TP.codTipoPublicacao
                    INNER JOIN     
                        gra_dados_gratuito_planner GDGP ON GDGP.idPublicacao = P.codPublicacao
                    WHERE 
                        GDGP.mes = @mes 
                        AND GDGP.ano = @ano 
                    ORDER BY
                        TP.descricaoCodTipoPublicacao;";

                return connection.Query<TipoVeiculo>(query, new { filtros.periodo.mes, filtros.periodo.ano });
            }
        }
    }
}
