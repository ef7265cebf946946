/*
 * Reads and replaces the operation codes of out-of-home campaigns and finds which campaigns and
 * advertisers a user may see, using Dapper queries over connections from BaseRepository. Each
 * method opens its own connection, so no state is shared between calls. Campanhas takes an
 * advertiser id list and a bypass flag, the same shapes that GetIdAnunciantes and
 * CheckUsuarioOOHVeiculoResponsavel return. CodigosOpUpdate rewrites a campaign's code rows, which
 * CampanhaOp reads back and Campanhas counts.
 */
using Dapper;

using Entities._Shared;
using Entities.Ooh;

using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Threading.Tasks;

namespace Repository.CodigosOp
{
    public class CodigosOpPainelRepository
    {
        /// <summary>
        /// Returns the advertiser ids linked to the user within their company, matching the Veiculo
        /// column against 1 for profile-3 users and 0 for everyone else; a null user yields null
        /// rather than an empty sequence, so callers must check for it.
        /// </summary>
        public async Task<IEnumerable<int>> GetIdAnunciantes(User user)
        {
            string responsavelIsVeiculo = "0";
            if (user != null)
            {
                if (user.IdProfile == 3) // 3 - Veículo
                {
                    responsavelIsVeiculo = "1";
                }
            }
            else
            {
                return null;
            }

            using (IDbConnection connection = BaseRepository.ConnectionSQL("QUAVOMEX"))
            {
                //Validação do usuário como anuncianteresponsavel
                string sql = string.Format(@" SELECT 
	                    [IdAnunciante]
                    FROM 
	                    [cysatix].[dbo].[AnuncianteResponsavel]
                    WHERE 
	                    [IdEmpresa] = @IdEmpresa
	                    AND [IdUsuario] = @IdUsuario
	                    AND [Veiculo] = {0};", responsavelIsVeiculo);

                // Only the Veiculo flag is formatted into the SQL text, and it can only be "0" or
                // "1"; company and user ids go in as parameters, and each returned IdAnunciante
                // maps to one int.
                return await connection.QueryAsync<int>(sql, new { IdEmpresa = user.IdCompany, IdUsuario = user.IdUsername });
            }
        }

        public async Task<bool> CheckUsuarioOOHVeiculoResponsavel(User user)
        {
            using (IDbConnection connection = BaseRepository.ConnectionSQL("OOH"))
            {
                //Validação do usuário como anuncianteresponsavel
                string sql = @"SELECT 
	                    IdVeiculo
                    FROM 
	                    [mooh].[dbo].[Veiculo] V
                    INNER JOIN
                        [mooh].[dbo].[Company] E ON E.[idCompany] = V.[IdCompany]
                    WHERE 
	                    E.[codFiliado] = @IdCompany
                        AND V.Email LIKE @Email";

                var retorno = await connection.QueryAsync<int>(sql, new { IdCompany = user.IdCompany, Email = "%" + user.Email + "%" });

                return retorno.Count() > 0;
            }
        }

        /// <summary>
        /// Returns every code row of the campaign, or an empty sequence when it has none.
        /// </summary>
        public async Task<IEnumerable<CampanhaOp>> CampanhaOp(int idCampanha)
        {
            using (IDbConnection connection = BaseRepository.ConnectionSQL("OOH"))
            {
                string sql = @"SELECT 
	                        IdCampanha
                            ,CodigoOp
                            ,Tempo
                        FROM 
	                        [mooh].[dbo].[CampanhaOp]
                        WHERE 
	                        IdCampanha = @IdCampanha;";

                return await connection.QueryAsync<CampanhaOp>(sql, new { IdCampanha = idCampanha });
            }
        }

        /// <summary>
        /// Returns campaigns in the listed statuses that have at least one digital circuit, with a
        /// null user giving null; QtdCodigosOp comes from a left join, so a campaign without codes
        /// shows 0 instead of being dropped.
        /// </summary>
        public async Task<IEnumerable<FollowUp>> Campanhas(User user, List<int> anunciantes, bool bypassAnunciante)
        {
            #region Where SQLs

            // These ids are concatenated literally into the IN clause, so the value must stay a
            // comma-separated list of numbers.
            string status = "3,5,7"; //3 - Aguardando envio códigos, 5 - Ativa, 7 - Aguardando painéis

            string whereIdCompany = "";
            string whereAnunciantes = "";
            if (user != null)
            {
                // Users of company 47 and users with profile 2 see campaigns from every company.
                // All other users only see those of their own company and, unless the vehicle
                // bypass applies, of their advertisers (none when they have no advertisers).
                if (user.IdCompany != 47 &&
                    user.IdProfile != 2)
                {
                    whereIdCompany = "AND E.[codFiliado] = @IdCompany";
                    // Dapper expands the list parameter into one SQL parameter per advertiser id.
                    if (!bypassAnunciante) whereAnunciantes = "AND C.[IdAnunciante] IN @Anunciantes";
                }
            }
            else
            {
                return null;
            }

            #endregion

            using (IDbConnection connection = BaseRepository.ConnectionSQL("OOH"))
            {
                // DISTINCT is needed because the join on CampanhaCircuito and Circuito repeats a
                // campaign once per matching digital circuit; for example, a campaign with two
                // digital circuits would otherwise appear twice.
                string sql = @" SELECT DISTINCT
                           C.[IdCampanha]
                          ,C.[IdVeiculo]
	                      ,V.[Descricao] AS Veiculo
                          ,C.[IdVeiculoPI]
	                      ,VPI.[Nome] AS VeiculoPI
                          ,C.[Titulo]
                          ,C.[IdAnunciante]
                          ,C.[Anunciante]
                          ,C.[Marca]
                          ,C.[Agencia]
                          ,C.[TipoPerfil]
                          ,C.[CodigoFiliado]
                          ,C.[UltimaAtualizacao]
                          ,C.[IdStatusCampanha]
                          ,SC.[Descricao] AS StatusCampanha
                          ,ISNULL(CO.[QtdCodigosOp], 0) AS QtdCodigosOp
                      FROM [mooh].[dbo].[Campanha] C
                      LEFT JOIN ( 
									SELECT 
										 [IdCampanha]
										,COUNT(DISTINCT [CodigoOp]) AS QtdCodigosOp
									FROM 
										[mooh].[dbo].[CampanhaOp]
									GROUP BY
										[IdCampanha]
								) CO ON CO.IdCampanha = C.IdCampanha
                      INNER JOIN [mooh].[dbo].[Veiculo] V ON V.IdVeiculo = C.IdVeiculo
                      INNER JOIN [mooh].[dbo].[Company] E ON E.[idCompany] = V.[IdCompany]
                      INNER JOIN [mooh].[dbo].[StatusCampanha] SC ON SC.IdStatusCampanha = C.IdStatusCampanha
                      INNER JOIN [mooh].[dbo].[CampanhaCircuito] CC ON CC.IdCampanha = C.IdCampanha
                      INNER JOIN [mooh].[dbo].[Circuito] CI ON CI.IdCircuito = CC.IdCircuito
                      INNER JOIN [mooh].[dbo].[VeiculoPI] VPI ON VPI.IdVeiculoPI = C.IdVeiculoPI
                      WHERE C.IdStatusCampanha IN (" + status + @")
                            " + whereIdCompany + @"
                            " + whereAnunciantes + @"
                            AND CI.Digital = 1;";

                return await connection.QueryAsync<FollowUp>(sql, new { IdCompany = user.IdCompany, Anunciantes = anunciantes });
            }
        }

        /// <summary>
        /// Replaces all codes of the campaign with the given list; the delete uses idCampanha, but
        /// each insert takes IdCampanha, CodigoOp and Tempo from its own CampanhaOp item and sets
        /// the fourth column to 1.
        /// </summary>
        public async Task<bool> CodigosOpUpdate(int idCampanha, IEnumerable<CampanhaOp> campanhaOps)
        {
            try
            {
                using (IDbConnection connection = BaseRepository.ConnectionSQL("OOH"))
                {
                    // The delete and the inserts run in one transaction, so a failed insert
                    // keeps the campaign's current codes.
                    connection.Open();
                    using var transaction = connection.BeginTransaction();

                    //Remoção dos códigos op atuais da campanha
                    string sql = @"DELETE FROM [mooh].[dbo].[CampanhaOp] 
                                        WHERE [IdCampanha] = @IdCampanha;";

                    await connection.ExecuteAsync(sql, new { IdCampanha = idCampanha }, transaction);

                    //Caso nenhum código op seja informado, apenas remove os códigos da campanha
                    if (campanhaOps.Count() == 0)
                    {
                        // With an empty list, only the delete is committed and the result is true.
                        transaction.Commit();
                        return true;
                    }

                    sql = @" INSERT INTO 
                            [mooh].[dbo].[CampanhaOp] 
                        VALUES ( 
                             @IdCampanha
                            ,@CodigoOp
                            ,@Tempo
                            ,1);";

                    // Dapper runs the insert once per element and sums the affected rows, so three
                    // codes give 3 and the result is true; a null list throws at Count() and ends
                    // in the catch.
                    var inserted = await connection.ExecuteAsync(sql, campanhaOps, transaction) >= 1;
                    // The commit makes the delete and the inserts visible together.
                    transaction.Commit();
                    return inserted;
                }
            }
            catch
            {
                // An exception from either the delete or the insert rolls both back and is returned
                // as false instead of being thrown.
                return false;
            }
        }
    }
}
