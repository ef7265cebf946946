using Dapper;
using Repository.Base;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Puts a test's rows in place, and reads them back, through the connections that the
    /// repositories use; the SQL Server stand-in holds one database for every name.
    /// </summary>
    public static class Db
    {
        public static T MySql<T>(string sql, object param = null)
        {
            using (var connection = BaseRepository.ConnectionMySQL()) return connection.ExecuteScalar<T>(sql, param);
        }

        public static void MySql(string sql, object param = null)
        {
            using (var connection = BaseRepository.ConnectionMySQL()) connection.Execute(sql, param);
        }

        public static T Sql<T>(string sql, object param = null)
        {
            using (var connection = BaseRepository.ConnectionSQL("OOH")) return connection.ExecuteScalar<T>(sql, param);
        }

        public static void Sql(string sql, object param = null)
        {
            using (var connection = BaseRepository.ConnectionSQL("OOH")) connection.Execute(sql, param);
        }
    }
}
