/*
 * Builds and runs the SQL queries behind the OOH campaign dashboard: listing a month's campaigns
 * for a user, campaign details and OP data, and circuit aggregates that compare planned rows in
 * CampanhaDashboardPrevisto with rows from a CampanhaDashboard table picked by a suffix. Every
 * method except GetPeriod opens its own connection and runs one query. Every method except
 * GetPeriod catches any exception and returns a fallback of null, 0 or an empty InfoCampanha. The
 * class holds no state, so the methods can be called in any order. Circuit lists and the table
 * suffix are put straight into the SQL text.
 */
using Dapper;
// ReSharper disable HeuristicUnreachableCode
using Entities._Shared;
using Entities.Ooh;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Repository.Ooh
{

    public class DashboardOohRepository
    {

        /// <summary>
        /// Always returns January 2017 through the current month and year; the method contains no
        /// await.
        /// </summary>
        public async Task<PeriodRevenue> GetPeriod()
        {
            // Today is the server's local date, so the last month changes at local midnight.
            DateTime now = DateTime.Today;

            return new PeriodRevenue { primeiroMes = 1, primeiroAno = 2017, ultimoMes = now.Month, ultimoAno = now.Year };

        }


        /// <summary>
        /// Returns campaigns whose start or end date falls in the given month and year. A null user
        /// gives null before any query runs.
        /// </summary>
        public async Task<IEnumerable<dynamic>> Campanhas(string mes, string ano, User user, List<int> anunciantes, bool bypassAnunciante)
        {
            try
            {
                var filtroVeiculo = string.Empty;
                var filtroAnunciante = string.Empty;

                if (user != null)
                {
                    // A user with IdCompany 47 or IdProfile 2 gets neither filter and sees every
                    // campaign in the period.
                    if (user.IdCompany != 47 && user.IdProfile != 2)
                    {
                        // bypassAnunciante drops only the advertiser filter; the company filter
                        // below still applies.
                        if (!bypassAnunciante)
                        {
                            // Ids [4, 9] give "AND C.[IdAnunciante] IN (4,9)". An empty list gives
                            // IN (0), which matches only advertiser id 0. A null list throws here,
                            // and the catch turns that into null.
                            filtroAnunciante = anunciantes.Count() > 0 ? $@"AND C.[IdAnunciante] IN ({string.Join(",", anunciantes.ToArray())})" : "AND C.[IdAnunciante] IN (0)";
                        }

                        // Profile 3 matches the company through the vehicle's owner row
                        // (E.CodFiliado). Any other profile matches the campaign's own
                        // CodigoFiliado.
                        if (user.IdProfile == 3) //Filiado
                        {
                            filtroVeiculo = $"AND E.[CodFiliado] = {user.IdCompany}";
                        }
                        else  // Anunciante
                        {
                            filtroVeiculo = $"AND C.[CodigoFiliado] = {user.IdCompany}";
                        }
                    }
                }
                else
                {
                    return null;
                }

                // DISTINCT is needed because the joins to CampanhaDashboardPrevisto and CampanhaOp
                // repeat each campaign once per matching row. The inner joins drop campaigns that
                // have no planned or OP rows. Style 103 formats Obs as dd/mm/yyyy. A campaign
                // running from 15 January to 10 March is not returned for February, since neither
                // its start nor its end falls in that month.
                var sql = $@" SELECT DISTINCT
                           C.[IdCampanha] AS Id
                          ,CONCAT('Campanha - ', C.[IdCampanha]) AS Descricao
                          ,CONCAT(CONVERT(VARCHAR(10),DataInicio, 103), ' a ', CONVERT(VARCHAR(10),DataFim, 103)) AS Obs
                      FROM
                            [mooh].[dbo].[Campanha] C
                      INNER JOIN
                            [mooh].[dbo].[Veiculo] V ON V.[IdVeiculo] = C.[IdVeiculo]
                      INNER JOIN
                            [mooh].[dbo].[Company] E ON E.[idCompany] = V.[IdCompany]
                      INNER JOIN
                            [mooh].[dbo].[CampanhaDashboardPrevisto] CDP ON CDP.[IdCampanha] = C.[IdCampanha]
                      INNER JOIN
                            [mooh].[dbo].[CampanhaOp] CO ON CO.[IdCampanha] = C.[IdCampanha]
                      WHERE
                            ((MONTH(C.[DataInicio]) = @mes AND YEAR(C.[DataInicio]) = @ano)
                            OR (MONTH(C.[DataFim]) = @mes AND YEAR(C.[DataFim]) = @ano))
                            {filtroVeiculo}
                            {filtroAnunciante};";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    // mes and ano go as parameters and are compared with the integers from MONTH
                    // and YEAR. A non-numeric value fails on the server and reaches the catch.
                    return await connection.QueryAsync<dynamic>(sql, new { mes, ano });
                }

            }
            catch (Exception ex)
            {
                // Callers get null both for a null user and for any failure, so null cannot be
                // told apart from an empty result.
                return null;
            }
        }

        /// <summary>
        /// Returns every OP code of the campaign, or null on any failure. No rows gives an empty
        /// sequence.
        /// </summary>
        public async Task<IEnumerable<string>> CodigosOp(int idCampanha)
        {
            try
            {
                var sql = $@" SELECT
                         CodigoOp
                    FROM
                        [dbo].[CampanhaOp] C
                    WHERE
                        [IdCampanha] = {idCampanha};";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return await connection.QueryAsync<string>(sql);
                }

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Averages Tempo over the campaign's OP rows. FirstOrDefault gives 0 when no row maps, and
        /// the catch also gives 0, so 0 can mean no data or an error.
        /// </summary>
        public async Task<int> MediaTempoOP(int idCampanha)
        {
            try
            {
                var sql = $@" SELECT
                            AVG(Tempo) AS MediaTempo
                        FROM
                            [dbo].[CampanhaOp]
                        WHERE
                            IdCampanha  = {idCampanha}";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return (await connection.QueryAsync<int>(sql)).FirstOrDefault();
                }

            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns one campaign row with display fields computed in SQL. A campaign without a
        /// matching VeiculoPI row yields no row, so the result is null. An error instead yields an
        /// empty InfoCampanha.
        /// </summary>
        public async Task<InfoCampanha> InfoCampanha(int idCampanha)
        {
            try
            {
                // Dias counts both ends: DataInicio on the 1st and DataFim on the 10th give
                // DATEDIFF 9 plus 1, so 10. DataAtivacao takes the Data of one CampanhaChanges row
                // with IdStatusCampanha 5; TOP (1) has no ORDER BY, so if several such rows exist,
                // any one of them may be returned.
                var sql = $@" SELECT
                         IdCampanha
                        ,DataCadastro
                        ,DataInicio
                        ,DataFim
                        ,CONCAT(CONVERT(VARCHAR(10),DataInicio, 103), ' a ', CONVERT(VARCHAR(10),DataFim, 103)) AS Periodo
                        ,DATEDIFF(day, DataInicio, DataFim) + 1 AS Dias
                        ,Anunciante
                        ,Marca
                        ,VPI.Nome AS Veiculo
                        ,Agencia
                        ,NumeroPI
                        ,(SELECT TOP (1) [Data]
                            FROM
                                [mooh].[dbo].[CampanhaChanges]
                            WHERE
                                IdCampanha = {idCampanha}
                                AND IdStatusCampanha = 5) AS DataAtivacao
                    FROM
                        [dbo].[Campanha] C
                    INNER JOIN
                        [mooh].[dbo].[VeiculoPI] VPI ON VPI.IdVeiculoPI = C.IdVeiculoPI
                    WHERE
                        [IdCampanha] = {idCampanha};";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return (await connection.QueryAsync<InfoCampanha>(sql)).FirstOrDefault();
                }

            }
            catch (Exception ex)
            {
                return new InfoCampanha();
            }
        }

        /// <summary>
        /// Summarises planned against realized counts per circuit, reading realized values from
        /// CampanhaDashboard plus the table suffix.
        /// </summary>
        public async Task<IEnumerable<Circuito>> Circuitos(string table, int idCampanha)
        {
            // A null suffix falls back to "Realizado", the CampanhaDashboardRealizado table.
            if (table == null) table = "Realizado";
            // Keeps only letters and digits: "Invalidado" stays as it is, while "Real-izado;"
            // becomes "Realizado". An emptied suffix targets the bare CampanhaDashboard table.
            table = new string(table.Where(char.IsLetterOrDigit).ToArray());

            try
            {
                // The inner subquery sums realized values per date, point and circuit, so each
                // planned row joins at most once and Previsto is not counted twice. Percentual is
                // Realizado times 100 over Previsto: 150 of 200 gives 75. NULLIF turns a zero
                // Previsto into NULL instead of a division error, and ISNULL then reports 0.
                // Circuits with no realized rows still appear with Realizado 0.
                var sql = $@" SELECT
                                            *
                                            ,ISNULL(CAST(Realizado AS decimal) * 100 / NULLIF(CAST(Previsto AS decimal),0),0) AS Percentual
                                        FROM (
                                            SELECT
                                                     CADP.[IdCircuito]
                                                    ,CADP.[Circuito] AS Nome
                                                    ,COUNT(DISTINCT CADP.[IdPontoOoh]) AS Pontos
                                                    ,CADP.[TotalTelasCircuito] AS Telas
                                                    ,SUM(CADP.[Previsto]) AS Previsto
                                                    ,SUM(ISNULL(CADR.[Realizado], 0)) AS Realizado
                                            FROM
                                                [mooh].[dbo].[CampanhaDashboardPrevisto] CADP
                                            LEFT JOIN (
                                                        SELECT
                                                                 [Data]
                                                                ,[IdCampanha]
                                                                ,[IdCampanhaPontoOoh]
                                                                ,[IdCircuito]
                                                                ,SUM([Realizado]) AS Realizado
                                                        FROM
                                                            [mooh].[dbo].[CampanhaDashboard{table}]
                                                        WHERE
                                                            [IdCampanha] = {idCampanha}
                                                        GROUP BY
                                                             [Data]
                                                            ,[IdCampanha]
                                                            ,[IdCampanhaPontoOoh]
                                                            ,[IdCircuito]
                                                      ) CADR ON CADR.[IdCampanha] = CADP.[IdCampanha]
                                                            AND CADR.[IdCampanhaPontoOoh] = CADP.[IdCampanhaPontoOoh]
                                                            AND CADR.[IdCircuito] = CADP.[IdCircuito]
                                                            AND CADR.[Data] = CADP.[Data]
                                            WHERE
                                                CADP.[IdCampanha] = {idCampanha}
                                            GROUP BY
                                                 CADP.[IdCircuito]
                                                ,CADP.[Circuito]
                                                ,CADP.[TotalTelasCircuito]
                                        ) TBL;";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return await connection.QueryAsync<Circuito>(sql);
                }

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Totals the campaign's invalidated rows. An empty circuit array means all circuits. A
        /// null array throws in string.Join inside the try, so the method returns null.
        /// </summary>
        public async Task<TotaisInvalidados> DadosCircuitosInvalidados(int idCampanha, int[] idCircuitos)
        {
            try
            {
                var whereCircuitos = string.Empty;
                string circuitos = string.Join(", ", idCircuitos);

                if (idCircuitos.Length > 0)
                {
                    // Circuits [3, 7] give "AND IdCircuito IN (3, 7)".
                    whereCircuitos = $"AND IdCircuito IN ({circuitos})";
                }

                // QtdDias counts distinct dates and Total counts rows. The column aliased
                // MediaQtdDiasAtrasado is filled with the SUM of QtdDiasAtrasado.
                var sql = $@"SELECT
                                     COUNT(DISTINCT Data) AS QtdDias
                                    ,SUM(QtdDiasAtrasado) AS MediaQtdDiasAtrasado
                                    ,COUNT(*) AS Total
                               FROM
                                    [dbo].[CampanhaDashboardInvalidado]
                               WHERE
                                    IdCampanha = {idCampanha}
                                    {whereCircuitos}";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return (await connection.QueryAsync<TotaisInvalidados>(sql)).FirstOrDefault();
                }

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns up to five campaign ids of the vehicle that have invalidated rows, newest id
        /// first. The given campaign is included when it has such rows.
        /// </summary>
        public async Task<IEnumerable<int>> HistoricoIndicadores(int idVeiculo, int idCampanha)
        {
            try
            {
                // GROUP BY reduces the many invalidated rows per campaign to one id. ORDER BY 1
                // sorts by the first selected column, IdCampanha.
                var sql = $@"SELECT TOP(5)
                                         CADI.IdCampanha
                                    FROM
                                        [dbo].[CampanhaDashboardInvalidado] CADI
                                    INNER JOIN
                                        [dbo].[Campanha] CA ON CA.IdCampanha = CADI.IdCampanha
                                    WHERE
                                        IdVeiculo =  {idVeiculo}
                                        AND CADI.IdCampanha <= {idCampanha}
                                    GROUP BY
                                        CADI.IdCampanha
                                    ORDER BY
                                        1 DESC";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return await connection.QueryAsync<int>(sql);
                }

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Groups the campaign's invalidated rows by status. The circuit filter works as in
        /// DadosCircuitosInvalidados.
        /// </summary>
        public async Task<IEnumerable<IndicadoresInvalidados>> TotalRealizadoPorIndicadores(int idCampanha, int[] idCircuitos)
        {
            try
            {
                var whereCircuitos = string.Empty;
                string circuitos = string.Join(", ", idCircuitos);

                if (idCircuitos.Length > 0)
                {
                    whereCircuitos = $"AND IdCircuito IN ({circuitos})";
                }

                // COUNT(Insercoes) counts only rows where Insercoes is not null, so it can be
                // lower than the row count behind SUM(Realizado).
                var sql = $@" SELECT
                                         IdStatusInvalidado
                                        ,COUNT(Insercoes) AS QtdeIndicador
                                        ,SUM(Realizado) AS Realizado
                                    FROM
                                        [dbo].[CampanhaDashboardInvalidado]
                                    WHERE
                                    IdCampanha = {idCampanha}
                                    {whereCircuitos}
                                    GROUP BY
                                        IdStatusInvalidado";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return await connection.QueryAsync<IndicadoresInvalidados>(sql);
                }

            }
            catch (Exception ex)
            {
                return null;


            }
        }
        /// <summary>
        /// Returns the day-by-day planned rows of the campaign, each with its matching realized
        /// screens and totals, ordered by date.
        /// </summary>
        public async Task<IEnumerable<CircuitoDados>> DadosCircuitos(string table, int idCampanha, int[] idCircuitos, int idStatusInvalidado = 0)
        {
            string joinJustificativa = "LEFT";
            string filtroWhereStatusInvalidadoJoin = string.Empty;

            // A positive status turns the join into an INNER join and keeps only realized rows
            // with that IdStatusInvalidado, so planned rows without such a row drop out. The
            // chosen table then needs that column, or the query fails and null is returned. A
            // status of 0 or below keeps every planned row, with realized values of 0 where
            // nothing matches.
            if (idStatusInvalidado > 0)
            {
                joinJustificativa = "INNER";
                filtroWhereStatusInvalidadoJoin = $"AND IdStatusInvalidado  = {idStatusInvalidado}";
            }

            if (table == null)
                table = "Realizado";
            // Same suffix cleaning as in Circuitos.
            table = new string(table.Where(char.IsLetterOrDigit).ToArray());

            try
            {
                var circuitos = string.Join(", ", idCircuitos);
                // An empty circuit list filters no circuit, as in DadosCircuitosInvalidados.
                var whereCircuitos = idCircuitos.Length > 0 ? $"AND [IdCircuito] IN ({circuitos})" : string.Empty;
                // The planned filter uses the CADP alias because the outer query sees IdCircuito
                // in both CADP and CADR, and an unqualified name there would be ambiguous.
                var whereCircuitosPrevisto = idCircuitos.Length > 0 ? $"AND CADP.[IdCircuito] IN ({circuitos})" : string.Empty;

                // ISNULL gives 0 for TelasRealizado and Realizado where a LEFT join found no
                // realized row. IdVeiculo comes from the inner join to Campanha, which drops
                // planned rows whose campaign is missing.
                var sql = $@" SELECT
                                                 CA.[IdVeiculo]
                                              ,CADP.[Data]
                                              ,CADP.[DiaDaSemana]
                                              ,CADP.[IdCampanha]
                                              ,CADP.[IdCircuito]
                                              ,CADP.[Circuito]
                                              ,CADP.[CodigoPontoOohFiliado]
                                              ,CADP.[Ponto]
                                              ,CADP.[Setor]
                                              ,CADP.[IdAdminAreaLevel1]
                                              ,CADP.[AdminAreaLevel1ShortName]
                                              ,CADP.[AdminAreaLevel1LongName]
                                              ,CADP.[IdAdminAreaLevel2]
                                              ,CADP.[AdminAreaLevel2LongName]
                                              ,CADP.[TotalPrevistoCircuito]
                                              ,CADP.[QtdDias]
                                              ,CADP.[TotalTelasCircuitoNoDia]
                                              ,CADP.[TotalTelasCircuito]
                                              ,CADP.[Telas] AS TelasPrevisto
                                              ,CADP.[Previsto]
                                              ,ISNULL(CADR.[Telas], 0) AS TelasRealizado
                                              ,ISNULL([Realizado], 0) AS Realizado
                                        FROM
                                            [mooh].[dbo].[CampanhaDashboardPrevisto] CADP
                                        INNER JOIN
                                            [mooh].[dbo].[Campanha] CA ON CADP.[IdCampanha] = CA.[IdCampanha]
                                        {joinJustificativa} JOIN (
                                                    SELECT
                                                           [Data]
                                                          ,[IdCampanha]
                                                          ,[IdCampanhaPontoOoh]
                                                          ,[IdCircuito]
                                                          ,[Telas]
                                                          ,SUM([Realizado]) AS Realizado
                                                    FROM
                                                        [mooh].[dbo].[CampanhaDashboard{table}] C
                                                    WHERE
                                                        [IdCampanha] = {idCampanha}
                                                        {whereCircuitos}
                                                        {filtroWhereStatusInvalidadoJoin}
                                                    GROUP BY
                                                         [Data]
                                                        ,[IdCampanha]
                                                        ,[IdCampanhaPontoOoh]
                                                        ,[IdCircuito]
                                                        ,[Telas]
                                                   ) CADR ON CADR.[IdCampanha] = CADP.[IdCampanha]
                                                         AND CADR.[IdCampanhaPontoOoh] = CADP.[IdCampanhaPontoOoh]
                                                         AND CADR.[IdCircuito] = CADP.[IdCircuito]
                                                         AND CADR.[Data] = CADP.[Data]
                                        WHERE
                                            CADP.[IdCampanha] = {idCampanha}
                                            {whereCircuitosPrevisto}
                                        ORDER BY
                                            CADP.[Data];";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return await connection.QueryAsync<CircuitoDados>(sql);
                }

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the average realized value per hour over the campaign's days. It reads only the
        /// realized table, so hours with no rows are absent.
        /// </summary>
        public async Task<IEnumerable<CircuitoDayParts>> DayPartsCircuitos(string table, int idCampanha, int[] idCircuitos, int qtdDias)
        {
            if (table == null)
                table = "Realizado";
            // Same suffix cleaning as in Circuitos.
            table = new string(table.Where(char.IsLetterOrDigit).ToArray());

            try
            {
                var circuitos = string.Join(", ", idCircuitos);
                // An empty circuit list filters no circuit, as in DadosCircuitos.
                var whereCircuitos = idCircuitos.Length > 0 ? $"AND CADR.[IdCircuito] IN ({circuitos})" : string.Empty;

                // qtdDias divides each hour's total: 700 over 7 days gives 100. A qtdDias of 0
                // raises a divide-by-zero error on the server, and the method returns null.
                var sql = $@" SELECT
                                             CADR.[Hora]
                                            ,(SUM(CADR.[Realizado]) / {qtdDias}) AS Realizado
                                        FROM
                                            [mooh].[dbo].[CampanhaDashboard{table}] CADR
                                        WHERE
                                            CADR.[IdCampanha] = {idCampanha}
                                            {whereCircuitos}
                                        GROUP BY
                                            CADR.[Hora]
                                        ORDER BY
                                            CADR.[Hora];";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    // Awaiting inside the using keeps the connection open until the query
                    // completes.
                    return await connection.QueryAsync<CircuitoDayParts>(sql);
                }

            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }

}
