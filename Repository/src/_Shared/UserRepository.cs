/*
 * Handles sign-in data for users. Login matches email and password against MySQL's users table and
 * returns the user with profile fields. FetchCompany then uses that user's IdProfile and IdCompany
 * to add company and access data, and InsertLastAccess stamps the sign-in time. FetchPermissions
 * reads the AUTH SQL Server database and returns the user's area URIs as one comma-separated
 * string.
 */
using System;
using Dapper;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Entities._Shared;

namespace Repository._Shared
{
    public class UserRepository
    {
        public async Task<User> Login(Login login)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // INSTR gives the 1-based position of the first 'Y' in perfilDegustacao, or 0 when
                // there is none, and isTrial receives that number. The two access columns are
                // selected as NULL so that only FetchCompany fills them.
                var query = $@" SELECT 
                            UF.codFiliado AS {nameof(User.IdCompany)}
                           ,U.Id AS {nameof(User.IdUsername)}
                           ,U.nome AS {nameof(User.Username)}
                           ,INSTR(U.perfilDegustacao, 'Y') as {nameof(User.isTrial)}
                           ,U.login AS {nameof(User.Email)}
                           ,U.tipo_perfil AS {nameof(User.IdProfile)}
                           ,U.dataCadastro AS {nameof(User.Registered)}
                           ,P.ds_perfil AS {nameof(User.Profile)}       
                           ,NULL AS {nameof(User.IdProfileAccess)}
                           ,NULL AS {nameof(User.ProfileAccess)}
                    FROM 
                         users U
                    INNER JOIN
                          users_filiados UF ON UF.codUser = U.Id
                    INNER JOIN 
                          perfil P ON P.Id = U.tipo_perfil
                    WHERE 
                          U.Login = @email AND
                          U.Senha = @password";

                // The inner joins drop users without a filiate link or a matching perfil row. A
                // user linked to several filiates yields several rows and only the first is kept;
                // null means no match.
                return (await connection.QueryAsync<User>(query, new { login.email, login.password })).FirstOrDefault();
            }
        }

        public async Task<User> FetchCompany(User user)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = string.Empty;
                User filiado = null;

                // Profiles 1 to 4 each map to a company table; any other IdProfile leaves query
                // empty.
                if (user.IdProfile == 1)
                {
                    // MySQL CONCAT returns NULL if any of estado1 to estado3 is NULL, so
                    // Permissions is either all three joined, like 'A,B,C', or null.
                    query = $@"SELECT 
                                     FC.nomeFiliado AS {nameof(User.Company)}
                                    ,FC.codPerfilConsumo AS {nameof(User.IdProfileAccess)}
                                    ,PC.descricaoConsumo AS {nameof(User.ProfileAccess)}
                                    ,FC.catContribuicao AS {nameof(User.IdAccess)}
                                    ,TP.dsContribuicao AS {nameof(User.Access)}
                                    ,CAST(CONCAT(FC.estado1,',',FC.estado2,',',FC.estado3) AS CHAR) AS {nameof(User.Permissions)}
                                 FROM 
                                    filiado_consumo FC
                                 INNER JOIN 
                                    tipo_contribuicao TP ON TP.codContribuicao = FC.catContribuicao
                                 INNER JOIN 
                                    perfil_consumo PC ON PC.codPerfilConsumo = FC.codPerfilConsumo
                                 WHERE 
                                    FC.codFiliado = @IdCompany";
                }
                else if ((user.IdProfile == 2) || (user.IdProfile == 4))
                {
                    // Permissions is NULL here, so the access-profile fields below are not copied
                    // for these profiles.
                    query = $@"SELECT 
                                     razao_social AS {nameof(User.Company)}
                                    ,NULL AS {nameof(User.IdAccess)}
                                    ,NULL AS {nameof(User.Access)}
                                    ,NULL AS {nameof(User.Permissions)}
                                 FROM 
                                    filiado_web
                                 WHERE 
                                    cod_editor = @IdCompany";
                }
                else if (user.IdProfile == 3)
                {
                    query = $@"SELECT 
                                     nomeFiliado AS {nameof(User.Company)}
                                    ,NULL AS {nameof(User.IdAccess)}
                                    ,NULL AS {nameof(User.Access)}
                                    ,NULL AS {nameof(User.Permissions)}
                                 FROM 
                                    filiado_impresso
                                 WHERE 
                                    codFiliado = @IdCompany";
                }

                // A profile with no company query, or a company with no row, leaves the user as it is.
                if (query == string.Empty) return user;
                filiado = (await connection.QueryAsync<User>(query, new { user.IdCompany })).FirstOrDefault();
                if (filiado == null) return user;
                // The company's state list is kept in CompanyPermissions, separate from
                // Permissions, so it survives the clearing below.
                user.CompanyPermissions = filiado.Permissions;
                user.Company = filiado.Company;
                user.IdAccess = filiado.IdAccess;
                user.Access = filiado.Access;

                if (filiado.Permissions != null)
                {
                    user.IdProfileAccess = filiado.IdProfileAccess;
                    user.ProfileAccess = filiado.ProfileAccess;

                    // With IdAccess 3, the user's own Permissions is set to null while
                    // CompanyPermissions keeps the list.
                    if (user.IdAccess == 3)
                    {
                        user.Permissions = null;
                    }
                }
            }

            return user;
        }

        public async Task InsertLastAccess(User user)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                var query = @"
                        UPDATE users
                        SET ultimoAcesso = @ultimoAcesso
                        WHERE id = @IdUsername";

                // The time comes from the server's local clock and is sent as a 'yyyy-MM-dd
                // HH:mm:ss' string rather than as a DateTime parameter.
                await connection.ExecuteAsync(query, new { ultimoAcesso = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), user.IdUsername });
            }
        }

        public async Task<string> FetchPermissions(int idUser)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                // FOR XML PATH('') joins ',' + uri across all rows into one string, and STUFF
                // drops the leading comma, so URIs /a and /b give ",/a,/b" and then "/a,/b". No
                // DISTINCT is applied, so an area reached through two profiles appears twice, and
                // characters such as & come back XML-encoded.
                var query = @"SELECT 
                        STUFF(
	                        (SELECT ',' + uri
		                        FROM user_profile up
		                        INNER JOIN profile_area pa
		                        ON up.idProfile = pa.idProfile
		                        INNER JOIN area a
		                        ON a.id = pa.idArea
		                        WHERE idUser = @idUser 
		                        For XML PATH ('')
	                        )
                        , 1, 1, '')";

                // With no matching rows the subquery is NULL, so STUFF yields NULL and the method
                // returns null.
                return (await connection.QueryAsync<string>(query, new { idUser })).FirstOrDefault();
            }
        }
    }
}
