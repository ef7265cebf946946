/*
 * Lists certified vehicles and their monthly certificate files from MySQL for one platform code: 3
 * for print, 4 for web and 6 for OOH, per the case comments. FetchListVehicles chooses a vehicle
 * query by code. FetchListCertificates takes ids from that list and returns one row per vehicle
 * and period, with the certificate PDF file name built inside the SQL. Both methods open a
 * connection per call and return fully read lists.
 */
using Dapper;
using Entities.Certificates;
using Repository._Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Repository.Certificates
{
    public class CertificatesRepository
    {
        /// <summary>
        /// Each case maps its own id and name columns to IdVehicle and Vehicle, so every platform
        /// fills the same entity.
        /// </summary>
        public async Task<IEnumerable<VehiclesCertified>> FetchListVehicles(int idPlataform)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = string.Empty;

                switch (idPlataform)
                {
                    case 3: // IMPRESSO
                        // Print and OOH vehicles both come from publicacao and are told apart only
                        // by the circulation code in the WHERE clause.
                        strSQL = @"SELECT 
                                     codPublicacao AS IdVehicle
                                    ,nomePublicacao AS Vehicle
                               FROM 
                                    publicacao as P
                               INNER JOIN 
                                    circulacao as C ON P.codCirculacao = C.codCirculacao 
                               WHERE 
                                    C.codCirculacao = 8 
                               ORDER BY 
                                    nomePublicacao;";
                        break;

                    case 4: // WEB
                        // Web vehicles are keyed by cod_filiado and limited to websites with
                        // flag_status Y and flag_stand_by N.
                        strSQL = @"SELECT 
                                     cod_filiado AS IdVehicle
                                    ,exibicao AS Vehicle
                               FROM 
                                    website
                               WHERE 
                                    flag_status = 'Y' AND flag_stand_by = 'N'
                               ORDER BY 
                                    exibicao;";
                        break;

                    case 6: // OOH
                        strSQL = @"SELECT 
                                     codPublicacao AS IdVehicle
                                    ,nomePublicacao AS Vehicle
                               FROM 
                                    publicacao as P
                               INNER JOIN 
                                    circulacao as C ON P.codCirculacao = C.codCirculacao 
                               WHERE 
                                    C.codCirculacao = 12 
                               ORDER BY 
                                    nomePublicacao;";
                        break;
                }

                return (await connection.QueryAsync<Entities.Certificates.VehiclesCertified>(strSQL)).ToList();
            }
        }

        /// <summary>
        /// An empty ids array returns null without a query. A null array gets past this check and
        /// reaches the query.
        /// </summary>
        public async Task<IEnumerable<Entities.Certificates.Certificates>> FetchListCertificates(int idPlataform, string[] idsVehicles)
        {
            if (idsVehicles != null && idsVehicles.Count() == 0)
            {
                return null;
            }

            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = string.Empty;

                switch (idPlataform)
                {
                    case 3: // IMPRESSO
                        // Period is the first day of the row's month. The file name is CDG_, then
                        // the month padded to two digits, then the year, then _ and the
                        // publication id. For example, mes 3 and idPublicacao 15 give CDG_03, the
                        // year, and _15.pdf. Only audited rows are kept, and DISTINCT removes
                        // repeated rows.
                        strSQL = @"SELECT DISTINCT
                                     P.nomePublicacao AS Vehicle
                                    ,STR_TO_DATE(CONCAT(G.ano,'-',G.mes,'-',1), '%Y-%c-%e') AS Period
                                    ,CAST(CONCAT('CDG_',IF (G.mes < 10, CONCAT(0,G.mes,G.ano),  CONCAT(G.mes,G.ano)),'_', G.idPublicacao,'.pdf') AS CHAR) AS Certificate
                               FROM 
                                    gra_dados_gratuito_planner G
                               INNER JOIN
                                    publicacao as P ON P.codPublicacao = G.idPublicacao
                               WHERE 
                                    G.auditado IS NOT NULL 
                                    AND G.idPublicacao IN @ids
                               ORDER BY 
                                    Period DESC;";

                        break;

                    case 4: // WEB
                        // A month counts only when metricas_certificadas has a production row for
                        // the same site, month and year. semana_ano IS NULL keeps only monthly
                        // rows. GROUP BY turns the several matching metric rows into one row per
                        // site and month. The file name puts the year before the padded month, for
                        // example certificado_, the site code, _, the year, _03.pdf.
                        strSQL = @"SELECT 
                                     W.exibicao AS Vehicle 
                                    ,STR_TO_DATE(CONCAT(DC.ano,'-',DC.mes,'-',1), '%Y-%c-%e') AS Period
                                    ,CAST(CONCAT('certificado_', DC.cod_filiado, '_', DC.ano, '_', IF (DC.mes < 10, CONCAT(0,DC.mes), DC.mes), '.pdf') AS CHAR) AS Certificate
                               FROM 
                                    dados_complementares DC
                               INNER JOIN 
                                    website W ON W.cod_filiado = DC.cod_filiado
                               INNER JOIN 
                                    metricas_certificadas MC ON MC.cod_filiado = DC.cod_filiado 
                                    AND MONTH(MC.data) = DC.mes
                                    AND YEAR(MC.Data) = DC.ano
                               WHERE 
                                    MC.flag_producao = 'Y' 
                                    AND W.cod_filiado IN @ids
                                    AND DC.semana_ano IS NULL 
                                    AND STR_TO_DATE(CONCAT(DC.ano,'-',DC.mes,'-',1), '%Y-%c-%e') < '2017-04-01'
                               GROUP BY 
                                    DC.cod_filiado, DC.ano, DC.mes 
                               ORDER BY 
                                    Period DESC;";
                        break;

                    case 6: // OOH
                        // Keeps only certificates marked divulgado = 'S'. The file name follows
                        // the print pattern with a CDOOH_ prefix.
                        strSQL = @"SELECT DISTINCT
                                     P.nomePublicacao AS Vehicle
                                    ,STR_TO_DATE(CONCAT(O.ano,'-',O.mes,'-',1), '%Y-%c-%e') AS Period
                                    ,CAST(CONCAT('CDOOH_',IF (O.mes < 10, CONCAT(0,O.mes,O.ano),  CONCAT(O.mes,O.ano)),'_', O.idPublicacao, '.pdf') AS CHAR) AS Certificate
                               FROM 
                                    ooh_certificado O
                               INNER JOIN
                                    publicacao as P ON P.codPublicacao = O.idPublicacao
                               WHERE 
                                    O.divulgado = 'S'
                                    AND O.idPublicacao IN @ids
                               ORDER BY 
                                    Period DESC;";

                        break;
                }

                // Dapper expands the ids array into the IN @ids list. Each query returns the
                // newest periods first.
                return (await connection.QueryAsync<Entities.Certificates.Certificates>(strSQL, new { ids = idsVehicles })).ToList();
            }
        }
    }
}
