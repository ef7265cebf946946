/*
 * Hands out new connections that are not yet open: MySQL under the fixed name MySQL, and SQL
 * Server under whatever name the caller gives. Callers own each connection and dispose it.
 */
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
        /// <summary>
        /// Read once, in the type initializer, so a missing file or ConnectionStrings section makes
        /// every later call throw TypeInitializationException.
        /// </summary>
        private static readonly JsonElement ConnectionStrings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")))
            .RootElement.GetProperty("ConnectionStrings");

        private static string ConnectionString(string name)
        {
            return ConnectionStrings.GetProperty(name).GetString();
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
