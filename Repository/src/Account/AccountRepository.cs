/*
 * Reads and updates user accounts. Each method opens its own connection through BaseRepository and
 * disposes it before returning. Most methods use the MySQL users table and its users_filiados
 * rows, which link a user to a company. The last five methods use SQL Server connections chosen by
 * name, and each turns any exception into false or null instead of throwing. A password-reset flow
 * uses the chave column: SaveToken writes a key, IsValid checks the email and key pair, and
 * ClearKey erases the key, so nothing stops a stored key from matching until ClearKey runs.
 */
using Dapper;
using Entities._Shared;
using Repository._Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Repository.Account
{
    public class AccountRepository
    {
        /// <summary>
        /// Dapper converts the row count to bool, so zero matches gives false and one or more gives
        /// true. A null key never matches, because in SQL `chave = NULL` is never true.
        /// </summary>
        public async Task<bool> IsValid(string email, string key)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = $@" SELECT Count(*)
                    FROM 
                         users
                    WHERE 
                          login = @email AND
                          chave = @key";

                return await connection.ExecuteScalarAsync<bool>(strSQL, new { email, key });
            }
        }

        /// <summary>
        /// Writes login.password into senha exactly as given. If no login matches, no row changes
        /// and no error is raised.
        /// </summary>
        public async Task UpdatePassword(Entities._Shared.Login login)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = $@" UPDATE users
                    SET senha = @password
                    WHERE 
                          login = @email";

                await connection.ExecuteAsync(strSQL, new { password = login.password, email = login.email });
            }
        }
        /// <summary>
        /// Setting chave to NULL means a later IsValid call for this email returns false with any
        /// key.
        /// </summary>
        public async Task ClearKey(string email)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = $@" UPDATE users
                    SET chave = NULL
                    WHERE 
                          login = @email";

                await connection.ExecuteAsync(strSQL, new { email });
            }
        }

        /// <summary>
        /// Both joins are inner joins, so a user with no users_filiados row or no perfil row gives
        /// null. A user linked to several companies yields several rows, and FirstOrDefault keeps
        /// whichever comes first, in no fixed order. IdProfileAccess and ProfileAccess are always
        /// selected as NULL.
        /// </summary>
        public async Task<User> FetchUser(int idUser)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                var strSQL = $@" SELECT 
                            UF.codFiliado AS IdCompany
                           ,U.Id AS IdUsername
                           ,U.nome AS Username
                           ,U.login AS Email
                           ,U.tipo_perfil AS IdProfile
                           ,P.ds_perfil AS Profile       
                           ,NULL AS IdProfileAccess
                           ,NULL AS ProfileAccess
                    FROM 
                         users U
                    INNER JOIN
                          users_filiados UF ON UF.codUser = U.Id
                    INNER JOIN 
                          perfil P ON P.Id = U.tipo_perfil
                    WHERE 
                          U.Id = {idUser}";

                return (await connection.QueryAsync<User>(strSQL)).FirstOrDefault();
            }
        }
        /// <summary>
        /// Same projection and joins as the id overload, with the user matched on login through a
        /// bound parameter.
        /// </summary>
        public async Task<User> FetchUser(string email)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                var strSQL = $@" SELECT 
                            UF.codFiliado AS IdCompany
                           ,U.Id AS IdUsername
                           ,U.nome AS Username
                           ,U.login AS Email
                           ,U.tipo_perfil AS IdProfile
                           ,P.ds_perfil AS Profile       
                           ,NULL AS IdProfileAccess
                           ,NULL AS ProfileAccess
                    FROM 
                         users U
                    INNER JOIN
                          users_filiados UF ON UF.codUser = U.Id
                    INNER JOIN 
                          perfil P ON P.Id = U.tipo_perfil
                    WHERE 
                          U.Login = @email";

                return (await connection.QueryAsync<User>(strSQL, new { email })).FirstOrDefault();
            }
        }

        /// <summary>
        /// Keeps users linked to idCompany through users_filiados and having profile idProfile.
        /// Names and emails are trimmed and the list is sorted by name. If nothing matches, the
        /// result is an empty sequence.
        /// </summary>
        public async Task<IEnumerable<User>> FetchUsers(int idCompany, int idProfile)
        {
            var sqlListUsers = $@"SELECT id as idUsername,
                                    TRIM(nome) as username,
                                    TRIM(login) as email,
                                    ultimoAcesso as lastAccess,
                                    dataCadastro as registered
                             FROM users
                             WHERE id in(       
                                         SELECT codUser 
                                         FROM users_filiados 
                                         WHERE codFiliado = {idCompany})
                             AND tipo_perfil = {idProfile}
                             ORDER BY nome ASC";

            using (var connection = BaseRepository.ConnectionMySQL())
            {
                return await connection.QueryAsync<User>(sqlListUsers);
            }
        }


        /// <summary>
        /// A row count converted to bool: true when at least one users row has this login.
        /// </summary>
        public async Task<bool> UserExists(string email)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                var strSQL = "SELECT COUNT(*) FROM users WHERE login = @email";

                return await connection.ExecuteScalarAsync<bool>(strSQL, new { email });
            }
        }
        /// <summary>
        /// Returns true only when the insert returns a positive id and a later count finds the
        /// login. The two inserts are not in a transaction. If the link insert throws, the users
        /// row stays and the exception reaches the caller.
        /// </summary>
        public async Task<bool> Create(User user)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                var result = false;

                int? userId = await InsertNewUser(connection, user);
                if (userId != null && userId > 0)
                {
                    // The id was checked for null and for being positive just above, so the
                    // conversion only unwraps the value.
                    await InsertUserAffiliate(user.IdCompany, connection, Convert.ToInt32(userId));

                    string strSelectQuery = "SELECT COUNT(*) FROM users WHERE login = @Email";
                    // Checks the insert by counting rows with the login, and converts the count to
                    // bool as in UserExists.
                    result = await connection.ExecuteScalarAsync<bool>(strSelectQuery, new { user.Email });
                }

                return result;
            }
        }

        //------------------------------------------------------------------------------
        private static async Task InsertUserAffiliate(int? idCompany, System.Data.IDbConnection connection, int userId)
        {
            // Links the new user to the company. A null idCompany is written into the quotes as an
            // empty value.
            var strSQL = $@"INSERT INTO users_filiados(codFiliado, codUser)
                                VALUES('{idCompany}', '{userId}');";

            await connection.ExecuteAsync(strSQL);
        }

        //------------------------------------------------------------------------------
        private static async Task<int?> InsertNewUser(System.Data.IDbConnection connection, User user)
        {
            // Converts isTrial to the Y/N flag stored in perfilDegustacao.
            var perfilDegustacao = user.isTrial ? "Y" : "N";
            // One batch inserts the row and then reads its Id back by login. dataCadastro is taken
            // from the application server's local clock, not the database clock. If the login
            // already existed, the SELECT can return more than one Id.
            var strSQL = $@"INSERT INTO users (login, nome, tipo_perfil, dataCadastro, perfilDegustacao)
                                VALUES(@Email, @Username, '{user.IdProfile}', '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}', '{perfilDegustacao}');
                    SELECT Id FROM users WHERE login = @Email; ";

            // Keeps the first Id returned, or null when the SELECT returns no row.
            return (await connection.QueryAsync<int?>(strSQL, new { user.Email, user.Username })).FirstOrDefault();
        }

        public async Task Edit(Entities._Shared.Login user)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = $@"";

                await connection.ExecuteAsync(strSQL);
            }
        }
        /// <summary>
        /// Guid is written in its default hyphenated text form, so IsValid only matches when the
        /// caller passes the key in that same form.
        /// </summary>
        public async Task SaveToken(string email, Guid guid)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = $@"UPDATE users
                       SET chave = '{guid}'
                       WHERE 
                        login = @email";

                await connection.ExecuteAsync(strSQL, new { email });
            }
        }
        /// <summary>
        /// One batch deletes the users row and then its company links. The two deletes are not in a
        /// transaction.
        /// </summary>
        public async Task Delete(Int32 id)
        {
            using (var connection = BaseRepository.ConnectionMySQL())
            {
                string strSQL = $@"DELETE
                       FROM users
                       WHERE Id = '{id}';
                       
                       DELETE
                       FROM users_filiados
                       WHERE codUser = '{id}';";

                await connection.ExecuteAsync(strSQL);
            }
        }


        /// <summary>
        /// Deletes every user_profile row for this user on the AUTH connection, whatever the
        /// profile. It returns false instead of throwing when anything fails.
        /// </summary>
        public async Task<bool> DeleteUserMenu(int idUser)
        {
            try
            {
                using (var connection = BaseRepository.ConnectionSQL("AUTH"))
                {
                    var sql = $@"DELETE FROM [dbo].[user_profile]
                            WHERE [IdUser] = {idUser};";

                    await connection.ExecuteAsync(sql);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the ids of users whose user_profile row has idProfile 20. On any exception it
        /// returns null, so callers must tell null (failure) apart from an empty list (no matches).
        /// </summary>
        public async Task<List<int>> FetchAllResponsavelMenu()
        {
            try
            {
                using (var connection = BaseRepository.ConnectionSQL("AUTH"))
                {
                    var sql = @"SELECT
                                 [idUser]
                            FROM[quavomex_auth].[dbo].[user_profile]
                            WHERE [idProfile] = 20;";

                    var lstResponsaveis = await connection.QueryAsync<int>(sql);

                    return lstResponsaveis.ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Adds one user_profile row. It returns false on any exception, including a failed insert
        /// of a pair that already exists, if the table rejects duplicates.
        /// </summary>
        public async Task<bool> InsertResponsavelMenu(int idUser, int idProfile)
        {
            try
            {
                using (var connection = BaseRepository.ConnectionSQL("AUTH"))
                {
                    var sql = $@"INSERT INTO [dbo].[user_profile]
                                ([idUser]
                                ,[idProfile])
                            VALUES
                                ({idUser}
                                ,{idProfile});";

                    await connection.ExecuteAsync(sql);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes only the row for this user and profile pair. Other profiles of the user stay. It
        /// returns true even when no row matched.
        /// </summary>
        public async Task<bool> DeleteResponsavelMenu(int idUser, int idProfile)
        {
            try
            {
                using (var connection = BaseRepository.ConnectionSQL("AUTH"))
                {
                    var sql = $@"DELETE FROM [dbo].[user_profile]
                            WHERE [IdUser] = {idUser} AND [IdProfile] = {idProfile};";

                    await connection.ExecuteAsync(sql);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes AnuncianteResponsavel rows whose IdUsuario equals id. It returns true even when
        /// no row matched, and false on any exception.
        /// </summary>
        public async Task<bool> DeleteAnuncianteResponsavel(int id)
        {
            try
            {
                using (var connection = BaseRepository.ConnectionSQL("QUAVOMEX"))
                {
                    var sql = $@"DELETE FROM [dbo].[AnuncianteResponsavel]
                       WHERE [IdUsuario] = {id};";

                    await connection.ExecuteAsync(sql);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
