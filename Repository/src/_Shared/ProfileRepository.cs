/*
 * Manages access profiles and their links to areas. ObterPerfis alone reads MySQL's perfil table
 * as id–description pairs; every other method works on the profile, system and profile_area tables
 * through the AUTH SQL Server connection. The Exists checks turn a row count into a bool. The
 * writes catch any exception and report it as false, so callers get a success flag rather than an
 * error. ProfilesArea supplies idParent as the profile id and IdMenuTopic as the area id.
 */
using System;
using Dapper;
using System.Threading.Tasks;
using System.Data;
using System.Collections.Generic;
using Entities._Shared;

namespace Repository._Shared
{
    public class ProfileRepository
    {
        public async Task<IEnumerable<KeyValuePair<int, string>>> ObterPerfis()
        {

            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // The aliases key and value let Dapper build each KeyValuePair through its
                // constructor.
                var query = "SELECT id as 'key', ds_perfil as 'value' FROM perfil ORDER BY ds_perfil ASC";

                return await connection.QueryAsync<KeyValuePair<int, string>>(query);
            }
        }

        public async Task<IEnumerable<Profile>> GetAll()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                // The correlated subquery fetches the system's description for each row, and a
                // profile whose idSystem has no system row gets a null system.
                var query = $@"
                    SELECT  id as idProfile,
		                    (SELECT description FROM system WHERE id = idSystem) as system,
		                    idSystem,
		                    description
                    FROM profile
                    ORDER BY description";

                return await connection.QueryAsync<Profile>(query);
            }
        }

        public async Task<IEnumerable<Profile>> GetBySystem(int idSystem)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                // Selects the same columns as GetAll but has no ORDER BY, so row order is left to
                // the database.
                var query = $@"
                    SELECT  id as idProfile,
		                    (SELECT description FROM system WHERE id = idSystem) as system,
		                    idSystem,
		                    description
                    FROM profile
                    WHERE idSystem = @idSystem";

                return await connection.QueryAsync<Profile>(query, new { idSystem });
            }
        }

        public async Task<bool> ProfileExists(Profile profile)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                // Dapper converts the count to bool, so 0 gives false and any positive count,
                // duplicates included, gives true.
                var query = @"SELECT COUNT(*) FROM profile WHERE idSystem = @idSystem AND description = @description";

                return await connection.ExecuteScalarAsync<bool>(query, new { profile.idSystem, profile.description });
            }
        }

        public async Task<bool> ProfileAreaExists(ProfilesArea profilesarea)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                // The same count-to-bool rule applies here, keyed on the profile and area pair.
                var query = @"SELECT COUNT(*) FROM profile_area WHERE idProfile = @idParent AND idArea = @IdMenuTopic";

                return await connection.ExecuteScalarAsync<bool>(query, new { profilesarea.idParent, profilesarea.IdMenuTopic });
            }
        }

        public async Task<bool> Create(Profile profile)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                try
                {
                    var query = @"INSERT INTO profile (idSystem, description)
                                VALUES(@idSystem, @description);";

                    // Any exception from the insert is caught below and becomes false, and the new
                    // profile's id is not returned.
                    await connection.ExecuteAsync(query, new { profile.idSystem, profile.description });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public async Task<bool> Update(Profile profile)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                try
                {
                    var query = @"UPDATE profile
                           SET idSystem = @idSystem,
                              description = @description
                         WHERE id = @IdProfile";

                    // The affected row count is ignored, so an IdProfile that matches nothing
                    // still returns true.
                    await connection.ExecuteAsync(query, new { profile.idSystem, profile.description, profile.IdProfile });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public async Task<bool> Delete(int idProfile)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                try
                {
                    var query = @"DELETE FROM profile WHERE id = @idProfile";

                    // Returns true even when no profile has that id, since only an exception
                    // yields false.
                    await connection.ExecuteAsync(query, new { idProfile });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            }
        }

        public async Task<bool> CreateProfileArea(ProfilesArea profilearea)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                try
                {
                    var query = @"INSERT INTO profile_area (idProfile, idArea)
                                VALUES(@idParent, @IdMenuTopic);";

                    // idParent goes into idProfile and IdMenuTopic into idArea. This insert does
                    // not look for an existing pair itself; ProfileAreaExists can check for one
                    // first.
                    await connection.ExecuteAsync(query, new { profilearea.idParent, profilearea.IdMenuTopic });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }


            }
        }

        public async Task<bool> DeleteProfileArea(int idParent, int idMenuTopic)
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionSQL("AUTH"))
            {
                try
                {
                    var query = @"DELETE FROM profile_area WHERE idProfile = @idParent and idArea = @idMenuTopic";

                    // Removes every row for the pair and, like Delete, returns true even when none
                    // existed.
                    await connection.ExecuteAsync(query, new { idParent, idMenuTopic });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            }
        }
    }
}
