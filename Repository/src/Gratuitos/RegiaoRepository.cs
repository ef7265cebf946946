/*
 * Reads regions from geo_regions in MySQL into Regiao objects, matching the idRegiao and
 * descricaoRegiao aliases to its properties. Get lists all regions sorted by name, and Get(id)
 * fetches one by code. Post returns only the regions that appear in gra_dados_gratuito_planner for
 * the filter's month and year. Every method uses a fresh connection inside a using block.
 */
using Entities._Shared;
using System.Linq;
using Dapper;
using System.Data;
using System.Collections.Generic;
using Entities.Gratuitos;

namespace Repository.Gratuitos
{
    public class RegiaoRepository
    {
        public IEnumerable<Regiao> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = @" SELECT DISTINCT SQL_CACHE 
                        GR.cod_region AS idRegiao, 
                        GR.region AS descricaoRegiao
                    FROM 
                        geo_regions GR                          
                    ORDER BY
                        GR.region;";

                // The rows are buffered before the connection is disposed, so callers can
                // enumerate the result after this method returns.
                return connection.Query<Regiao>(query);
            }
        }

        public Regiao Get(int id)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = $@" SELECT DISTINCT SQL_CACHE 
                        GR.cod_region AS idRegiao, 
                        GR.region AS descricaoRegiao
                    FROM 
                        geo_regions GR      
                    WHERE 
                        GR.cod_region = @id;";

                // Yields null for an unknown code.
                return connection.Query<Regiao>(query, new { id }).FirstOrDefault();
            }
        }

        public IEnumerable<Regiao> Post(Filtros filtros)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = $@" SELECT DISTINCT SQL_CACHE 
                        GR.cod_region AS idRegiao, 
                        GR.region AS descricaoRegiao
                    FROM 
                        geo_regions GR      
                    INNER JOIN     
                        gra_dados_gratuito_planner GDGP ON GDGP.idRegiao = GR.cod_region
                    WHERE 
                        GDGP.mes = @mes 
                        AND GDGP.ano = @ano 
                    ORDER BY
                        GR.region;";

                // The anonymous object's members become the @mes and @ano parameters. DISTINCT
                // removes the repeats that the one-to-many join produces.
                return connection.Query<Regiao>(query, new { filtros.periodo.mes, filtros.periodo.ano });
            }
        }
    }
}
