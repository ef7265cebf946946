/*
 * Lists each periodicity type with its latest available end month and a display label. Only
 * circulation records whose end month lies in a bounded range are counted.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Dapper;
using System.Data;

namespace Repository.Controladas
{
    public class TipoPeriodicidadeRepository
    {
        /// <summary>
        /// The SET statement runs in the same command before the SELECT. That makes DATE_FORMAT's
        /// %b produce pt_BR month abbreviations. Dapper maps the SELECT's rows to
        /// TipoPeriodicidade.
        /// </summary>
        public IEnumerable<Entities._Shared.TipoPeriodicidade> Get()
        {
            using (IDbConnection cn = BaseRepository.ConnectionMySQL())
            {
                // End months are compared as padded year-month strings. The range runs from the
                // literal 201505 up to the smallest value in periodo_certificados for
                // codTipoCirculacao 3, because ORDER BY 1 LIMIT 1 picks the earliest. For the
                // label, the maximum is split into its first four and last two characters. These
                // are rebuilt as the first day of that month and printed as "* Disponível até: "
                // followed by the abbreviated month, a slash and the year.
                string sqlQuery = @" SET lc_time_names = 'pt_BR';
                    SELECT SQL_CACHE
                           CR.codTipoPeriodicidade AS idTipoPeriodicidade,
                           TP.descricaoTipoPeriodicidade AS descricaoTipoPeriodicidade,
                           MAX(CONCAT(CR.anoFinal,IF(CR.mesFinal < 10,CONCAT(0,CR.mesFinal),CR.mesFinal))) AS ultimoMesAno,
                           CONCAT('* Disponível até: ',DATE_FORMAT(STR_TO_DATE(CONCAT(LEFT(MAX(CONCAT(CR.anoFinal,IF(CR.mesFinal < 10,CONCAT(0,CR.mesFinal),CR.mesFinal))),4), '-', RIGHT(MAX(CONCAT(CR.anoFinal,IF(CR.mesFinal < 10,CONCAT(0,CR.mesFinal),CR.mesFinal))),2), '-', 1), '%Y-%c-%e'), '%b/%Y')) AS periodoFinal
                    FROM
                           circulacao_revista CR
                    INNER JOIN
                            publicacao P ON P.codPublicacao = CR.codPublicacao
                    INNER JOIN
                           tipo_periodicidade TP ON TP.codTipoPeriodicidade = CR.codTipoPeriodicidade
                    WHERE
                           P.codCirculacao IN (2,3,5,6,9,10,11) 
                           AND CONCAT(CR.anoFinal,IF(CR.mesFinal < 10,CONCAT(0,CR.mesFinal),CR.mesFinal)) 
                           BETWEEN 
                                   201505 
                           AND 
                           (
                               SELECT DISTINCT
                                      CONCAT(ano,IF(mes < 10,CONCAT(0,mes),mes))								 
                                FROM 
                                      periodo_certificados
                                WHERE 
                                      codTipoCirculacao IN (3) 
                                ORDER BY 1
                                LIMIT 1
                           )
                    GROUP BY
                           CR.codTipoPeriodicidade;";

                return cn.Query<Entities._Shared.TipoPeriodicidade>(sqlQuery);
            }
        }
    }
}
