/*
 * Reads states from the geo_uf_cods table in MySQL and maps each row to Estado through the
 * idEstado and descricaoEstado column aliases. Each method opens its own connection, runs one
 * Dapper query and disposes the connection when it returns. The parameterless Get lists every
 * state by name, Get(id) looks one up by code, and Post keeps only states that have planner rows
 * for a given month and year.
 */
using Entities._Shared;
using System.Linq;
using Dapper;
using System.Data;
using System.Collections.Generic;
using Entities.Gratuitos;

namespace Repository.Gratuitos
{
    public class EstadoRepository
    {
        public IEnumerable<Estado> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = @" SELECT DISTINCT SQL_CACHE 
                        GUC.cod_uf AS idEstado, 
                        GUC.estado AS descricaoEstado
                    FROM 
                        geo_uf_cods GUC                          
                    ORDER BY
                        GUC.estado;";

                // Dapper's Query buffers rows by default, so the returned sequence can still be
                // enumerated after the using block closes the connection.
                return connection.Query<Estado>(query);
            }
        }

        public Estado Get(int id)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = $@" SELECT DISTINCT SQL_CACHE 
                        GUC.cod_uf AS idEstado, 
                        GUC.estado AS descricaoEstado
                    FROM 
                        geo_uf_cods GUC      
                    WHERE 
                        GUC.cod_uf = @id;";

                // Returns null when no row has that code.
                return connection.Query<Estado>(query, new { id }).FirstOrDefault();
            }
        }

        public IEnumerable<Estado> Post(Filtros filtros)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = $@" SELECT DISTINCT SQL_CACHE 
                        GUC.cod_uf AS idEstado, 
                        GUC.estado AS descricaoEstado
                    FROM 
                        geo_uf_cods GUC      
                    INNER JOIN     
                        gra_dados_gratuito_planner GDGP ON GDGP.idUf = GUC.cod_uf
                    WHERE 
                        GDGP.mes = @mes 
                        AND GDGP.ano = @ano 
                    ORDER BY
                        GUC.estado;";

                // The join gives one row per planner entry, so DISTINCT folds them back to one row
                // per state. Both filtros and its periodo must be non-null.
                return connection.Query<Estado>(query, new { filtros.periodo.mes, filtros.periodo.ano });
            }
        }
    }
}
