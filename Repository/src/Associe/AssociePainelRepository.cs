/*
 * Reads and updates the requests in the Associe table over the SQL Server connection named
 * "QUAVOMEX". Get lists requests, joined to their status description, newest protocol first, with
 * an optional filter on status. Post changes a request's status. When the new status is 3 and the
 * request's idFiliacao is 4, Post first matches the company website on the "WEB" connection. It
 * then inserts a filiado_web row and a website row over MySQL, and only after that updates the
 * status. Errors come back as a returned string, not as exceptions. MySQL rows already inserted
 * are not removed if the final update then fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Dapper;
using System.Data;
using Entities;
using Entities._Shared;
using System.Data.SqlClient;
using Entities.Associe;

namespace Repository.Associe
{
    public class AssociePainelRepository
    {
        /// <summary>
        /// A null id returns requests in every status. Dapper maps each column to the Pedido
        /// property of the same name. Dapper buffers the rows by default, so the returned sequence
        /// is complete before the connection is disposed.
        /// </summary>
        public IEnumerable<Pedido> Get(int? id)
        {
            string whereStatus = "";
            if (id != null)
            {
                // For example, id 2 yields "WHERE A.[idAssocieStatus] = 2". When there is no id,
                // whereStatus stays empty and the query has no WHERE clause.
                whereStatus = $"WHERE A.[idAssocieStatus] = {id}";
            }
            using (IDbConnection cn = BaseRepository.ConnectionSQL("QUAVOMEX"))
            {
                string query = $" SELECT " +
                               $" 	     A.[protocolo]" +
                               $"        ,A.[filiacao]" +
                               $"        ,A.[razaoSocial]      " +
                               $"        ,A.[dataHoraSolicitacao]      " +
                               $"        ,A.[idAssocieStatus]" +
                               $"        ,S.[associeStatus]" +
                               $"        ,A.[dataHoraStatus]" +
                               $"    FROM " +
                               $"	    [cysatix].[dbo].[Associe] A" +
                               $"    INNER JOIN" +
                               $"        [cysatix].[dbo].[AssocieStatus] S ON A.[idAssocieStatus] = S.[idAssocieStatus]" +
                               $"    {whereStatus}" +
                               $"    ORDER BY" +
                               $"        [protocolo] DESC;";

                return cn.Query<Pedido>(query);
            }
        }

        /// <summary>
        /// Returns "OK" when the status row is updated. If a provisioning lookup fails it returns
        /// one of two fixed messages, and the status is left unchanged. If any step throws, it
        /// returns the exception's message.
        /// </summary>
        public string Post(AlteraStatus alteraStatus)
        {
            string msg;
            try
            {
                Pedido pedido = new Pedido();
                string query = string.Empty;

                // Only status 3 runs the cross-database provisioning. Any other status goes
                // straight to the final UPDATE.
                if (alteraStatus.IdAssocieStatus == 3)
                {
                    using (IDbConnection cn = BaseRepository.ConnectionSQL("QUAVOMEX"))
                    {
                        query = string.Format(" SELECT " +
                                      " 	     A.[idAssocieStatus]" +
                                      "        ,A.[idFiliacao]" +
                                      "        ,A.[razaoSocial]      " +
                                      "        ,A.[websiteEmpresa]      " +
                                      "        ,A.[razaoSocial]" +
                                      "    FROM " +
                                      "	    [cysatix].[dbo].[Associe] A" +
                                      "    WHERE [protocolo] = {0}",
                                      alteraStatus.Protocolo);

                        // FirstOrDefault gives null when no row has this protocolo. Provisioning
                        // is then skipped, but the UPDATE below still runs.
                        pedido = cn.Query<Pedido>(query).FirstOrDefault();
                    }

                    if (pedido != null && pedido.IdFiliacao == 4) //IdFiliacao = 4 NOVO ASSOCIE
                    {
                        int codFiliadoWeb = 0;
                        using (IDbConnection cn = BaseRepository.ConnectionSQL("WEB"))
                        {
                            query = @"
                                            SELECT TOP(1)
	                                            [idWebsite]
                                            FROM 
	                                            [webaudit].[dbo].[website]
                                            WHERE 
	                                            REPLACE(REPLACE(LOWER(REPLACE(LOWER(website),'https://','')),'http://',''),'www.','') like @website
                                            ORDER BY 1 DESC";

                            // If nothing matches, FirstOrDefault on int returns 0. A null
                            // WebsiteEmpresa makes ToLower throw, and the catch below turns that
                            // into the returned message.
                            codFiliadoWeb = cn.Query<int>(query, new { website = pedido.WebsiteEmpresa.ToLower().Replace("https://", "").Replace("http://", "").Replace("www.", "") + "%" }).FirstOrDefault();
                        }

                        // A result of 0 means the website was not found. The method returns before
                        // any insert or status update.
                        if (codFiliadoWeb == 0)
                        {
                            msg = "Não foi possível atualizar o status, pois existem dados divergentes no campo do website da empresa";
                            return msg;
                        }
                        else
                        {
                            using (IDbConnection cn = BaseRepository.ConnectionMySQL())
                            {
                                query = $"INSERT INTO" +
                                        $"                    filiado_web (razao_social)" +
                                        $"                 VALUES" +
                                        $"                    (@razaoSocial)";

                                // The generated key is not returned by the insert. It is read back
                                // by selecting the highest cod_editor that has the same
                                // razao_social. This assumes the row just inserted has the largest
                                // key for that name.
                                cn.Execute(query, new { razaoSocial = pedido.RazaoSocial });

                                query = $"SELECT " +
                                        $"                    cod_editor" +
                                        $"                FROM" +
                                        $"                    filiado_web" +
                                        $"                WHERE" +
                                        $"                    razao_social = @razaoSocial" +
                                        $"                ORDER BY 1 DESC" +
                                        $"                LIMIT 1";

                                int cod_editor = cn.Query<int>(query, new { razaoSocial = pedido.RazaoSocial }).FirstOrDefault();

                                // A result of 0 means no filiado_web row was found for the name.
                                // The method returns with the status unchanged, but the insert
                                // above has already run.
                                if (cod_editor == 0)
                                {
                                    msg = "Não foi possível atualizar o status, pois ocorreu um erro ao inserir a razão social na tabela filiado_web";
                                    return msg;
                                }
                                else
                                {
                                    // The two ints are formatted into the SQL text, while website
                                    // goes in as a parameter. The new row is created with
                                    // flag_status 'Y'.
                                    query = string.Format("INSERT INTO " +
                                                          "	                                                    website (cod_filiado, cod_editor, website, flag_status)" +
                                                          "                                                     VALUES " +
                                                          "	                                                    ({0}, {1}, @website, 'Y')", codFiliadoWeb, cod_editor);

                                    cn.Execute(query, new { website = pedido.WebsiteEmpresa });
                                }
                            }
                        }
                    }
                }
                // Reached by every path that did not return early: other statuses, a missing
                // request, a filiation other than 4, or completed provisioning.
                using (IDbConnection cn = BaseRepository.ConnectionSQL("QUAVOMEX"))
                {
                    // The timestamp is stored as text in 24-hour format.
                    query = string.Format("UPDATE [cysatix].[dbo].[associe]" +
                                        "        SET [idAssocieStatus] = {0}" +
                                        "        ,[dataHoraStatus] = '{1}'" +
                                        "        ,[observacoes] = @observacoes" +
                                        "        WHERE [protocolo] = {2}", alteraStatus.IdAssocieStatus, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), alteraStatus.Protocolo);
                    // The observacoes text is passed as a parameter, and it overwrites any earlier
                    // value on the row.
                    cn.Execute(query, new { observacoes = alteraStatus.Observacoes });
                }
                msg = "OK";

            }
            catch (Exception e)
            {
                // Catches failures from all three connections, so callers always get a string.
                // They must compare it to "OK" to detect success.
                msg = e.Message;
            }
            return msg;
        }
    }
}
