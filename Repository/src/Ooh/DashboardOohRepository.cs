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

        public async Task<PeriodRevenue> GetPeriod()
        {
            DateTime now = DateTime.Today;

            return new PeriodRevenue { primeiroMes = 1, primeiroAno = 2017, ultimoMes = now.Month, ultimoAno = now.Year };

        }


        public async Task<IEnumerable<dynamic>> Campanhas(string mes, string ano, User user, List<int> anunciantes, bool bypassAnunciante)
        {
            try
            {
                var filtroVeiculo = string.Empty;
                var filtroAnunciante = string.Empty;

                if (user != null)
                {
                    if (user.IdCompany != 47 && user.IdProfile != 2)
                    {
                        if (!bypassAnunciante)
                        {
                            filtroAnunciante = anunciantes.Count() > 0 ? $@"AND C.[IdAnunciante] IN ({string.Join(",", anunciantes.ToArray())})" : "AND C.[IdAnunciante] IN (0)";
                        }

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

                var sql = " SELECT DISTINCT\r\n" +
                "                           C.[IdCampanha] AS Id\r\n" +
                "                          ,CONCAT('Campanha - ', C.[IdCampanha]) AS Descricao\r\n" +
                "                          ,CONCAT(CONVERT(VARCHAR(10),DataInicio, 103), ' a ', CONVERT(VARCHAR(10),DataFim, 103)) AS Obs\r\n" +
                "                      FROM \r\n" +
                "                            [mooh].[dbo].[Campanha] C\r\n" +
                "                      INNER JOIN \r\n" +
                "                            [mooh].[dbo].[Veiculo] V ON V.[IdVeiculo] = C.[IdVeiculo]\r\n" +
                "                      INNER JOIN\r\n" +
                "                            [mooh].[dbo].[Company] E ON E.[idCompany] = V.[IdCompany]\r\n" +
                "                      INNER JOIN\r\n" +
                "                            [mooh].[dbo].[CampanhaDashboardPrevisto] CDP ON CDP.[IdCampanha] = C.[IdCampanha] \r\n" +
                "                      INNER JOIN\r\n" +
                "                            [mooh].[dbo].[CampanhaOp] CO ON CO.[IdCampanha] = C.[IdCampanha]\r\n" +
                "                      WHERE \r\n" +
                "                            ((MONTH(C.[DataInicio]) = @mes AND YEAR(C.[DataInicio]) = @ano)\r\n" +
                "                            OR (MONTH(C.[DataFim]) = @mes AND YEAR(C.[DataFim]) = @ano))\r\n" +
                "                            " + filtroVeiculo + "\r\n" + "                            " + filtroAnunciante + ";";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    return await connection.QueryAsync<dynamic>(sql, new { mes, ano });
                }

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<IEnumerable<string>> CodigosOp(int idCampanha)
        {
            try
            {
                var sql = $" SELECT \r\n" +
                $"\t                     CodigoOp\r\n" +
                $"                    FROM\r\n" +
                $"\t                    [dbo].[CampanhaOp] C\r\n" +
                $"                    WHERE\r\n" +
                $"\t                    [IdCampanha] = {idCampanha};";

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

        public async Task<int> MediaTempoOP(int idCampanha)
        {
            try
            {
                var sql = $" SELECT \r\n" +
                $"\t                        AVG(Tempo) AS MediaTempo \r\n" +
                $"                        FROM\r\n" +
                $"\t                        [dbo].[CampanhaOp]\r\n" +
                $"                        WHERE\r\n" +
                $"\t                        IdCampanha  = {idCampanha}";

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

        public async Task<InfoCampanha> InfoCampanha(int idCampanha)
        {
            try
            {
                var sql = $" SELECT \r\n" +
                $"\t                     IdCampanha\r\n" +
                $"                        ,DataCadastro\r\n" +
                $"                        ,DataInicio\r\n" +
                $"                        ,DataFim\r\n" + $"\t                    ,CONCAT(CONVERT(VARCHAR(10),DataInicio, 103), ' a ', CONVERT(VARCHAR(10),DataFim, 103)) AS Periodo\r\n" + $"                        ,DATEDIFF(day, DataInicio, DataFim) + 1 AS Dias\r\n" + $"\t                    ,Anunciante\r\n" + $"\t                    ,Marca\r\n" + $"\t                    ,VPI.Nome AS Veiculo\r\n" + $"\t                    ,Agencia\r\n" + $"                        ,NumeroPI\r\n" +
                $"                        ,(SELECT TOP (1) [Data] \r\n" +
                $"                            FROM \r\n" +
                $"\t                            [mooh].[dbo].[CampanhaChanges]\r\n" +
                $"                            WHERE \r\n" +
                $"\t                            IdCampanha = {idCampanha}\r\n" +
                $"\t                            AND IdStatusCampanha = 5) AS DataAtivacao\r\n" +
                $"                    FROM\r\n" +
                $"\t                    [dbo].[Campanha] C\r\n" + $"                    INNER JOIN \r\n" + $"\t                    [mooh].[dbo].[VeiculoPI] VPI ON VPI.IdVeiculoPI = C.IdVeiculoPI\r\n" + $"                    WHERE\r\n" +
                $"\t                    [IdCampanha] = {idCampanha};";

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

        public async Task<IEnumerable<Circuito>> Circuitos(string table, int idCampanha)
        {
            if (table == null) table = "Realizado";
            table = new string(table.Where(char.IsLetterOrDigit).ToArray());

            try
            {
                var sql = string.Format($" SELECT\r\n" +
                $"\t                                        *\r\n" + $"\t                                        ,ISNULL(CAST(Realizado AS decimal) * 100 / NULLIF(CAST(Previsto AS decimal),0),0) AS Percentual\r\n" + $"                                        FROM (\r\n" +
                $"\t                                        SELECT \r\n" +
                $"\t\t                                             CADP.[IdCircuito]\r\n" + $"\t\t                                            ,CADP.[Circuito] AS Nome\r\n" + $"\t\t                                            ,COUNT(DISTINCT CADP.[IdPontoOoh]) AS Pontos\r\n" + $"\t\t                                            ,CADP.[TotalTelasCircuito] AS Telas\r\n" + $"\t\t                                            ,SUM(CADP.[Previsto]) AS Previsto\r\n" + $"\t\t                                            ,SUM(ISNULL(CADR.[Realizado], 0)) AS Realizado\r\n" +
                $"\t                                        FROM \r\n" +
                $"\t\t                                        [mooh].[dbo].[CampanhaDashboardPrevisto] CADP\r\n" + $"\t                                        LEFT JOIN (\r\n" +
                $"\t\t                                                SELECT \r\n" +
                $"\t\t\t                                                     [Data]\r\n" + $"\t\t\t                                                    ,[IdCampanha]\r\n" + $"\t\t\t                                                    ,[IdCampanhaPontoOoh]\r\n" + $"                                                                ,[IdCircuito]\r\n" + $"\t\t\t                                                    ,SUM([Realizado]) AS Realizado\r\n" +
                $"\t\t                                                FROM \r\n" +
                $"\t\t\t                                                [mooh].[dbo].[CampanhaDashboard{table}]\r\n" +
                $"\t\t                                                WHERE\r\n" +
                $"\t\t\t                                                [IdCampanha] = {idCampanha}\r\n" +
                $"\t\t                                                GROUP BY\r\n" +
                $"\t\t\t                                                 [Data]\r\n" + $"\t\t\t                                                ,[IdCampanha]\r\n" + $"\t\t\t                                                ,[IdCampanhaPontoOoh]\r\n" + $"                                                            ,[IdCircuito]\r\n" + $"\t                                                  ) CADR ON CADR.[IdCampanha] = CADP.[IdCampanha] \r\n" + $"                                                            AND CADR.[IdCampanhaPontoOoh] = CADP.[IdCampanhaPontoOoh]\r\n" + $"                                                            AND CADR.[IdCircuito] = CADP.[IdCircuito]\r\n" + $"                                                            AND CADR.[Data] = CADP.[Data]\r\n" +
                $"\t                                        WHERE\r\n" +
                $"\t\t                                        CADP.[IdCampanha] = {idCampanha}\r\n" +
                $"\t                                        GROUP BY\r\n" +
                $"\t\t                                         CADP.[IdCircuito]\r\n" +
                $"\t\t                                        ,CADP.[Circuito]\r\n" +
                $"\t\t                                        ,CADP.[TotalTelasCircuito]\r\n" + $"                                        ) TBL;"
            );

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

        public async Task<TotaisInvalidados> DadosCircuitosInvalidados(int idCampanha, int[] idCircuitos)
        {
            try
            {
                var whereCircuitos = string.Empty;
                string circuitos = string.Join(", ", idCircuitos);

                if (idCircuitos.Length > 0)
                {
                    whereCircuitos = $"AND IdCircuito IN ({circuitos})";
                }

                var sql = $"SELECT \r\n" +
                $"                                     COUNT(DISTINCT Data) AS QtdDias\r\n" +
                $"\t                                ,SUM(QtdDiasAtrasado) AS MediaQtdDiasAtrasado\r\n" +
                $"\t                                ,COUNT(*) AS Total\r\n" +
                $"                               FROM\r\n" +
                $"\t                                [dbo].[CampanhaDashboardInvalidado]\r\n" +
                $"                               WHERE\r\n" +
                $"\t                                IdCampanha = {idCampanha}\r\n" +
                $"\t                                {whereCircuitos}";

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

        public async Task<IEnumerable<int>> HistoricoIndicadores(int idVeiculo, int idCampanha)
        {
            try
            {
                var sql = string.Format($"SELECT TOP(5)\r\n" +
                $"\t                                     CADI.IdCampanha \r\n" +
                $"                                    FROM\r\n" +
                $"\t                                    [dbo].[CampanhaDashboardInvalidado] CADI\r\n" +
                $"                                    INNER JOIN\r\n" +
                $"\t                                    [dbo].[Campanha] CA ON CA.IdCampanha = CADI.IdCampanha\r\n" +
                $"                                    WHERE\r\n" +
                $"\t                                    IdVeiculo =  {idVeiculo}\r\n" +
                $"\t                                    AND CADI.IdCampanha <= {idCampanha}\r\n" +
                $"                                    GROUP BY\r\n" +
                $"\t                                    CADI.IdCampanha\r\n" +
                $"                                    ORDER BY\r\n" +
                $"\t                                    1 DESC");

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

                var sql = $" SELECT \r\n" +
                $"\t                                     IdStatusInvalidado\r\n" +
                $"\t                                    ,COUNT(Insercoes) AS QtdeIndicador\r\n" +
                $"\t                                    ,SUM(Realizado) AS Realizado\r\n" +
                $"                                    FROM\r\n" +
                $"\t                                    [dbo].[CampanhaDashboardInvalidado]\r\n" +
                $"                                    WHERE\r\n" +
                $"\t                                IdCampanha = {idCampanha}\r\n" +
                $"\t                                {whereCircuitos}\r\n" +
                $"                                    GROUP BY\r\n" +
                $"\t                                    IdStatusInvalidado";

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
        public async Task<IEnumerable<CircuitoDados>> DadosCircuitos(string table, int idCampanha, int[] idCircuitos, int idStatusInvalidado = 0)
        {
            string joinJustificativa = "LEFT";
            string filtroWhereStatusInvalidadoJoin = string.Empty;

            if (idStatusInvalidado > 0)
            {
                joinJustificativa = "INNER";
                filtroWhereStatusInvalidadoJoin = $"AND IdStatusInvalidado  = {idStatusInvalidado}";
            }

            if (table == null)
                table = "Realizado";
            table = new string(table.Where(char.IsLetterOrDigit).ToArray());

            try
            {
                var circuitos = string.Join(", ", idCircuitos);
                // An empty circuit list filters no circuit, as in DadosCircuitosInvalidados.
                var whereCircuitos = idCircuitos.Length > 0 ? $"AND [IdCircuito] IN ({circuitos})" : string.Empty;
                var whereCircuitosPrevisto = idCircuitos.Length > 0 ? $"AND CADP.[IdCircuito] IN ({circuitos})" : string.Empty;

                var sql = $" SELECT \r\n" +
                $"                                                 CA.[IdVeiculo]\r\n" + $"                                              ,CADP.[Data]\r\n" + $"                                              ,CADP.[DiaDaSemana]\r\n" + $"                                              ,CADP.[IdCampanha]\r\n" + $"                                              ,CADP.[IdCircuito]\r\n" + $"                                              ,CADP.[Circuito]\r\n" + $"                                              ,CADP.[CodigoPontoOohFiliado]\r\n" + $"                                              ,CADP.[Ponto]\r\n" + $"                                              ,CADP.[Setor]\r\n" + $"                                              ,CADP.[IdAdminAreaLevel1]\r\n" + $"                                              ,CADP.[AdminAreaLevel1ShortName]\r\n" + $"                                              ,CADP.[AdminAreaLevel1LongName]\r\n" + $"                                              ,CADP.[IdAdminAreaLevel2]\r\n" + $"                                              ,CADP.[AdminAreaLevel2LongName]\r\n" + $"                                              ,CADP.[TotalPrevistoCircuito]\r\n" + $"                                              ,CADP.[QtdDias]\r\n" + $"                                              ,CADP.[TotalTelasCircuitoNoDia]\r\n" + $"                                              ,CADP.[TotalTelasCircuito]\r\n" + $"                                              ,CADP.[Telas] AS TelasPrevisto\r\n" + $"                                              ,CADP.[Previsto]\r\n" +
                $"\t                                          ,ISNULL(CADR.[Telas], 0) AS TelasRealizado\r\n" +
                $"\t                                          ,ISNULL([Realizado], 0) AS Realizado\r\n" +
                $"                                        FROM \r\n" +
                $"\t                                        [mooh].[dbo].[CampanhaDashboardPrevisto] CADP\r\n" + $"                                        INNER JOIN\r\n" + $"                                            [mooh].[dbo].[Campanha] CA ON CADP.[IdCampanha] = CA.[IdCampanha]\r\n" + $"                                        {joinJustificativa} JOIN (\r\n" +
                $"\t                                                SELECT \r\n" +
                $"\t\t                                                   [Data]\r\n" + $"\t\t                                                  ,[IdCampanha]\r\n" + $"\t\t                                                  ,[IdCampanhaPontoOoh]\r\n" + $"                                                          ,[IdCircuito]\r\n" + $"\t\t                                                  ,[Telas]\r\n" + $"\t\t                                                  ,SUM([Realizado]) AS Realizado\r\n" +
                $"\t                                                FROM \r\n" +
                $"\t\t                                                [mooh].[dbo].[CampanhaDashboard{table}] C\r\n" +
                $"\t                                                WHERE\r\n" + $"                                                        [IdCampanha] = {idCampanha}\r\n" + $"\t\t                                                {whereCircuitos}\r\n" + $"                                                        {filtroWhereStatusInvalidadoJoin}\r\n" +
                $"\t                                                GROUP BY\r\n" +
                $"\t\t                                                 [Data]\r\n" + $"\t\t                                                ,[IdCampanha]\r\n" + $"\t\t                                                ,[IdCampanhaPontoOoh]\r\n" + $"                                                        ,[IdCircuito]\r\n" + $"                                                        ,[Telas]\r\n" + $"                                                   ) CADR ON CADR.[IdCampanha] = CADP.[IdCampanha] \r\n" + $"                                                         AND CADR.[IdCampanhaPontoOoh] = CADP.[IdCampanhaPontoOoh]\r\n" + $"                                                         AND CADR.[IdCircuito] = CADP.[IdCircuito]\r\n" + $"                                                         AND CADR.[Data] = CADP.[Data]\r\n" +
                $"                                        WHERE\r\n" + $"                                            CADP.[IdCampanha] = {idCampanha}\r\n" +
                $"\t                                        {whereCircuitosPrevisto}\r\n" +
                $"                                        ORDER BY \r\n" + $"                                            CADP.[Data];";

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

        public async Task<IEnumerable<CircuitoDayParts>> DayPartsCircuitos(string table, int idCampanha, int[] idCircuitos, int qtdDias)
        {
            if (table == null)
                table = "Realizado";
            table = new string(table.Where(char.IsLetterOrDigit).ToArray());

            try
            {
                var circuitos = string.Join(", ", idCircuitos);
                // An empty circuit list filters no circuit, as in DadosCircuitos.
                var whereCircuitos = idCircuitos.Length > 0 ? $"AND CADR.[IdCircuito] IN ({circuitos})" : string.Empty;

                var sql = $" SELECT \r\n" +
                $"\t                                         CADR.[Hora]\r\n" +
                $"\t                                        ,(SUM(CADR.[Realizado]) / {qtdDias}) AS Realizado\r\n" +
                $"                                        FROM\r\n" +
                $"\t                                        [mooh].[dbo].[CampanhaDashboard{table}] CADR\r\n" +
                $"                                        WHERE\r\n" + $"                                            CADR.[IdCampanha] = {idCampanha}\r\n" +
                $"\t                                        {whereCircuitos}\r\n" +
                $"                                        GROUP BY\r\n" + $"                                            CADR.[Hora]\r\n" +
                $"                                        ORDER BY \r\n" + $"                                            CADR.[Hora];";

                using (var connection = BaseRepository.ConnectionSQL("OOH"))
                {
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
