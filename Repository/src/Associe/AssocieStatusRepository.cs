/*
 * Lists the rows of AssocieStatus, optionally just one status id, sorted by the status
 * description.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Dapper;
using System.Data;
using Entities;
using Entities._Shared;
using System.Data.SqlClient;
using Entities.Associe;

namespace Repository.Associe
{
    public class AssocieStatusRepository
    {
        /// <summary>
        /// A null id returns every status. The alias DescAssocieStatus lets Dapper fill that
        /// property from the associeStatus column. For example, id 3 adds "WHERE [idAssocieStatus]
        /// = 3".
        /// </summary>
        public IEnumerable<AssocieStatus> Get(int? id)
        {
            string whereStatus = "";
            if (id != null)
            {
                whereStatus = $"WHERE [idAssocieStatus] = {id}";
            }
            // Uses the SQL Server connection named "QUAVOMEX", not MySQL.
            using (IDbConnection cn = BaseRepository.ConnectionSQL("QUAVOMEX"))
            {
                string query = $" SELECT " +
                               $" 	     [idAssocieStatus]" +
                               $"        ,[associeStatus] AS [DescAssocieStatus]" +
                               $"    FROM " +
                               $"        [cysatix].[dbo].[AssocieStatus]" +
                               $"    {whereStatus}" +
                               $"    ORDER BY" +
                               $"        [associeStatus] ASC;";

                return cn.Query<AssocieStatus>(query);
            }
        }
    }
}
