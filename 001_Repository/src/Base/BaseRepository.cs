using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.Json;
using MySql.Data.MySqlClient;

namespace Repository.Base
{
    /// <summary>
    /// Opens the connections; their strings are read by name from appsettings.json's
    /// ConnectionStrings, beside the program.
    /// </summary>
    public static class BaseRepository
    {
        private static string ConnectionString(string name)
        {
            using (var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))))
            {
                return settings.RootElement.GetProperty("ConnectionStrings").GetProperty(name).GetString();
            }
        }

        public static MySqlConnection ConnectionMySQL()
        {
            return new MySqlConnection(ConnectionString("MySQL"));
        }

        public static SqlConnection ConnectionSQL(string name)
        {
            return new SqlConnection(ConnectionString(name));
        }
    }
}
