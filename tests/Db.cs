using Dapper;
using Repository.Base;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Puts a test's rows in place through the same connections that the repositories use.
    /// </summary>
    public static class Db
    {
        public static void MySql(string sql, object param = null)
        {
            using (var connection = BaseRepository.ConnectionMySQL()) connection.Execute(sql, param);
        }

        public static void Sql(string sql, object param = null)
        {
            using (var connection = BaseRepository.ConnectionSQL("OOH")) connection.Execute(sql, param);
        }
    }
}
