/*
 * Reads every row of the campaign report table through Dapper on the OOH connection and sets Css
 * to "active" on the final row in the order the query returned them. ToList finishes reading
 * before the connection is disposed.
 */
using Dapper;
using Entities._Shared;
using Entities.Ooh;
using System;
using System.Collections.Generic;
using System.Linq;
// ReSharper disable PossibleNullReferenceException

// ReSharper disable HeuristicUnreachableCode

namespace Repository.Ooh
{
    public class CampaignReportOohRepository
    {
        public IEnumerable<CampaignReport> Get()
        {
            using (var connection = BaseRepository.ConnectionSQL("OOH"))
            {
                var sql = @"SELECT
                     [DataCampanha]
                    ,[QtdePontos]
                    ,[QtdeTelas]
                    ,[QtdeExibicoes]
                  FROM [mooh].[dbo].[CampanhaRelatorio];";

                var retorno = connection.Query<CampaignReport>(sql).ToList();

                // An empty table skips the marking and returns an empty list.
                if (retorno != null && retorno.Count() > 0)
                {
                    retorno.Last().Css = "active";
                }

                return retorno;
            }
        }
    }

}
