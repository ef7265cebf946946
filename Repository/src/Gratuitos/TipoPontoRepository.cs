/*
 * Loads point types from gra_tipo_ponto in MySQL as TipoPonto values. It can return all of them
 * sorted by description, one by its id, or only those referenced by planner rows in a chosen month
 * and year. Each call opens and disposes its own connection.
 */
using Dapper;
using Entities._Shared;
using Entities.Gratuitos;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Repository.Gratuitos
{
    public class TipoPontoRepository
    {
        public IEnumerable<TipoPonto> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = @" SELECT DISTINCT SQL_CACHE 
                        GTP.idTipoPonto AS idTipoPonto, 
                        GTP.descricaoTipoPonto AS descricaoTipoPonto
                    FROM 
                        gra_tipo_ponto GTP                    
                    ORDER BY
                        GTP.descricaoTipoPonto;";

                return connection.Query<TipoPonto>(query);
            }
        }

        public TipoPonto Get(int id)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // Unlike the other queries here, this lookup has no DISTINCT and no SQL_CACHE
                // hint. It returns every matching row, FirstOrDefault keeps the first, and the
                // result is null when none match.
                var query = $@"SELECT idTipoPonto AS idTipoPonto, 
                         descricaoTipoPonto as descricaoTipoPonto
                FROM gra_tipo_ponto
                WHERE idTipoPonto = @id;";

                return connection.Query<TipoPonto>(query, new { id }).FirstOrDefault();
            }
        }

        public IEnumerable<TipoPonto> Post(Filtros filtros)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // Joining on GDGP.idTipoPonto repeats a type once per planner entry, and DISTINCT
                // folds them into one row per type. A null filtros or periodo throws before the
                // query runs.
                var query = $@" SELECT DISTINCT SQL_CACHE 
                        GTP.idTipoPonto AS idTipoPonto, 
                        GTP.descricaoTipoPonto AS descricaoTipoPonto
                    FROM 
                        gra_tipo_ponto GTP
                    INNER JOIN     
                        gra_dados_gratuito_planner GDGP ON GDGP.idTipoPonto = GTP.idTipoPonto
                    WHERE 
                        GDGP.mes = @mes 
                        AND GDGP.ano = @ano 
                    ORDER BY
                        GTP.descricaoTipoPonto;";

                return connection.Query<TipoPonto>(query, new { filtros.periodo.mes, filtros.periodo.ano });
            }
        }
    }
}
