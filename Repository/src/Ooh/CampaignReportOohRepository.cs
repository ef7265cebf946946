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
                var sql = "SELECT  \r\n" +
                "                     [DataCampanha]\r\n" + "                    ,[QtdePontos]\r\n" + "                    ,[QtdeTelas]\r\n" + "                    ,[QtdeExibicoes]\r\n" + "                  FROM [mooh].[dbo].[CampanhaRelatorio];";

                var retorno = connection.Query<CampaignReport>(sql).ToList();

                if (retorno != null && retorno.Count() > 0)
                {
                    retorno.Last().Css = "active";
                }

                return retorno;
            }
        }
    }

}
