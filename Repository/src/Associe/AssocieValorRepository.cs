/*
 * Builds an AssocieValor for a company id at the current moment. It reads a ubc factor and three
 * company lists from RevenueCommon. Each raw amount is then passed through RevenueCommon.GetValue
 * with that factor. The top-level ManHour and ManHourSpecial come from the first metric row. The
 * lists are copied into the result's collections with their values converted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using Repository.Common;
using Entities.Revenue;
using Entities.Associe;

namespace Repository.Associe
{
    public class AssocieValorRepository
    {
        public AssocieValor Get(int id)
        {
            // One timestamp is shared by all four lookups, so the factor and the lists refer to
            // the same period.
            DateTime datePeriod = DateTime.Now;

            float ubc = RevenueCommon.GetValueUbc(datePeriod);
            IEnumerable<CompanyRangeMetric> lstCompanyRangeMetric = RevenueCommon.GetListCompanyRangeMetric(datePeriod, id);
            IEnumerable<CompanyRangeVehicle> lstCompanyRangeVehicle = RevenueCommon.GetListCompanyMaxRangeVehicle(datePeriod, id);
            IEnumerable<CompanyContribution> lstCompanyContribution = RevenueCommon.GetListCompanyContribution(datePeriod, id);
            // When the metric list is empty, both top-level values are 0, and FirstOrDefault is
            // never dereferenced. Otherwise only the first row's man-hour figures are used.
            AssocieValor associeValor = new AssocieValor()
            {
                ManHour = lstCompanyRangeMetric.Count() > 0 ? RevenueCommon.GetValue(ubc, lstCompanyRangeMetric.FirstOrDefault().ManHour) : 0,
                ManHourSpecial = lstCompanyRangeMetric.Count() > 0 ? RevenueCommon.GetValue(ubc, lstCompanyRangeMetric.FirstOrDefault().ManHourSpecial) : 0,
            };

            // Each row is re-created with converted amounts and added to the result, so the source
            // rows are left unchanged.
            foreach (CompanyRangeMetric companyRangeMetric in lstCompanyRangeMetric)
            {
                associeValor.CompanyRangeMetric.Add(new CompanyRangeMetric()
                {
                    Metric = companyRangeMetric.Metric,
                    Value = RevenueCommon.GetValue(ubc, companyRangeMetric.Value),
                    ManHour = RevenueCommon.GetValue(ubc, companyRangeMetric.ManHour),
                    ManHourSpecial = RevenueCommon.GetValue(ubc,  companyRangeMetric.ManHourSpecial)
                });
            }

            // Only Vehicle and the converted Value are carried over. Any other property of the
            // source row keeps its default.
            foreach (CompanyRangeVehicle companyRangeVehicle in lstCompanyRangeVehicle)
            {
                associeValor.CompanyRangeVehicle.Add(new CompanyRangeVehicle()
                {
                    Vehicle = companyRangeVehicle.Vehicle,
                    Value = RevenueCommon.GetValue(ubc, companyRangeVehicle.Value)                    
                });
            }
            
            // Contribution and Description are copied as they are. Only Value is converted with
            // ubc.
            foreach (CompanyContribution companyContribution in lstCompanyContribution)
            {
                associeValor.CompanyContribution.Add(new CompanyContribution()
                {
                    Contribution = companyContribution.Contribution,
                    Description = companyContribution.Description,                    
                    Value = RevenueCommon.GetValue(ubc, companyContribution.Value)
                });
            }

            return associeValor;
        }
    }
}
