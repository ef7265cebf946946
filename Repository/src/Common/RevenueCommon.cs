/*
 * Each method opens its own MySQL connection and reads, for one date and one affiliate code, the
 * revenue rows in force: metric ranges, each vehicle's highest range, and contributions.
 * GetValueUbc gives the UBC rate for the date, and GetValue multiplies a value given in UBC units
 * by that rate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Entities.Revenue;

namespace Repository.Common
{
    /// <summary>
    /// Revenue figures in force on a date: a row is in force from dataInicio until dataFim, or
    /// with no end when dataFim is null. Values are in UBC units.
    /// </summary>
    public static class RevenueCommon
    {
        /// <summary>
        /// Shared filter text spliced into every query. Both bounds are inclusive, so a row that
        /// ends on the date itself still counts. Only this constant is interpolated; the date and
        /// company are sent as parameters.
        /// </summary>
        private const string EmVigor = "dataInicio <= @data AND (dataFim IS NULL OR dataFim >= @data)";

        public static float GetValueUbc(DateTime data)
        {
            using (IDbConnection connection = BaseRepository.ConnectionMySQL())
            {
                var query = $@"SELECT valor FROM revenue_ubc
                    WHERE {EmVigor}
                    ORDER BY dataInicio DESC
                    LIMIT 1";

                // When several rows are in force, the latest dataInicio wins. When none is,
                // FirstOrDefault gives 0, and every GetValue result then becomes 0.
                return connection.Query<float>(query, new { data }).FirstOrDefault();
            }
        }

        public static IEnumerable<CompanyRangeMetric> GetListCompanyRangeMetric(DateTime data, int company)
        {
            using (IDbConnection connection = BaseRepository.ConnectionMySQL())
            {
                var query = $@"SELECT metrica AS Metric, valor AS Value, homemHora AS ManHour, homemHoraEspecial AS ManHourSpecial
                    FROM revenue_faixa_metrica
                    WHERE codFiliado = @company AND {EmVigor}
                    ORDER BY valor";

                // Dapper buffers results by default, so the rows are read before the using block
                // disposes the connection.
                return connection.Query<CompanyRangeMetric>(query, new { data, company });
            }
        }

        public static IEnumerable<CompanyRangeVehicle> GetListCompanyMaxRangeVehicle(DateTime data, int company)
        {
            using (IDbConnection connection = BaseRepository.ConnectionMySQL())
            {
                // Several rows can be in force for one vehicle at once; MAX keeps a single row per
                // vehicle, with its highest value.
                var query = $@"SELECT veiculo AS Vehicle, MAX(valor) AS Value
                    FROM revenue_faixa_veiculo
                    WHERE codFiliado = @company AND {EmVigor}
                    GROUP BY veiculo
                    ORDER BY veiculo";

                return connection.Query<CompanyRangeVehicle>(query, new { data, company });
            }
        }

        public static IEnumerable<CompanyContribution> GetListCompanyContribution(DateTime data, int company)
        {
            using (IDbConnection connection = BaseRepository.ConnectionMySQL())
            {
                // Because this is an inner join, a contribution whose code has no
                // tipo_contribuicao row is dropped.
                var query = $@"SELECT RC.codContribuicao AS Contribution, TC.dsContribuicao AS Description, RC.valor AS Value
                    FROM revenue_contribuicao RC
                    INNER JOIN tipo_contribuicao TC ON TC.codContribuicao = RC.codContribuicao
                    WHERE RC.codFiliado = @company AND {EmVigor}
                    ORDER BY RC.codContribuicao";

                return connection.Query<CompanyContribution>(query, new { data, company });
            }
        }

        /// <summary>
        /// The rate comes first and the value second; for example, ubc 2.5 and value 4 give 10.
        /// </summary>
        public static float GetValue(float ubc, float value)
        {
            return value * ubc;
        }
    }
}
