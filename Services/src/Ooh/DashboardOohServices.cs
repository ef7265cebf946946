/*
 * Builds the data behind an out-of-home campaign dashboard by reading raw rows from two
 * repositories and shaping them into totals, chart series, map values and per-city, per-day,
 * per-hour and per-point tables. Campanhas narrows the campaign list by the caller's company,
 * profile and advertiser links. DetalhesCampanha, DadosCircuitos and DadosInvalidado aggregate
 * circuit rows for one campaign, and each catches any exception and returns an empty object
 * instead. The table name's first letter switches DadosCircuitos between an "R" path with
 * not-reported points and an "I" path that calls CalculateTotaisInvalidados once for the campaign
 * and once per historical campaign. No state is shared between calls beyond the two repository
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities;
using Entities._Enum;
using Entities._Shared;
using Entities.Ooh;
using Repository.CodigosOp;
using Repository.Ooh;
using Services.Helpers;

namespace Services.Ooh
{
    /// <summary>
    /// Builds the OOH dashboard payloads from DashboardOohRepository and CodigosOpPainelRepository.
    /// The table name's first letter ("R" or "I") selects which branches and labels apply.
    /// </summary>
    public class DashboardOohServices
    {
        /// <summary>
        /// Created once in the constructor; every call on this service instance goes through the
        /// same repository object.
        /// </summary>
        private readonly DashboardOohRepository _dashboardOohRepository;
        private readonly CodigosOpPainelRepository _codigosOpPainelRepository;

        /// <summary>
        /// Builds both repositories directly, so this service has no injected dependencies and
        /// cannot be given substitutes through its constructor.
        /// </summary>
        public DashboardOohServices()
        {
            _dashboardOohRepository = new DashboardOohRepository();
            _codigosOpPainelRepository = new CodigosOpPainelRepository();
        }

        /// <summary>
        /// Passes the repository's period result through unchanged, with no filtering or error
        /// handling.
        /// </summary>
        public async Task<PeriodRevenue> GetPeriod()
        {
            return await _dashboardOohRepository.GetPeriod();           
        }

        /// <summary>
        /// Returns a fixed two-item list pairing a display name with an operation label; nothing is
        /// read from a repository.
        /// </summary>
        public async Task<dynamic> GetInformacao()
        {
            var retorno = new List<object>()
            {
                new { Nome = "Realizado", Operacao = "Válida" },
                new { Nome = "Invalidado", Operacao = "Inválida" }
            };

            return retorno;
        }

        /// <summary>
        /// Works out the advertiser list and a bypass flag for the user, then hands both to the
        /// repository along with the filter's month and year.
        /// </summary>
        public async Task<IEnumerable<dynamic>> Campanhas(FilterDashboard filter)
        {
            var bypassAnunciante = false;
            // Profile 3 marks the user as the one case where the bypass check below can run.
            var veiculo = filter.User.IdProfile == 3;
            var anunciantes = new List<int>();

            // Users of company 47 or profile 2 get no advertiser list. Every other user is limited
            // to the advertisers that GetIdAnunciantes returns for them.
            if (filter.User.IdCompany != 47 && filter.User.IdProfile != 2)
            {
                var idAnunciantes = await _codigosOpPainelRepository.GetIdAnunciantes(filter.User);
                // A null result leaves the list empty rather than failing.
                if (idAnunciantes != null) anunciantes = idAnunciantes.ToList();

                // The bypass check runs only for a profile 3 user whose advertiser list came back
                // empty; any other user keeps bypassAnunciante false.
                if (veiculo && anunciantes.Count() == 0)
                {
                    bypassAnunciante = await _codigosOpPainelRepository.CheckUsuarioOOHVeiculoResponsavel(filter.User);
                }
            }

            // For company 47 or profile 2 this always passes an empty list and false.
            return await _dashboardOohRepository.Campanhas(filter.Mes, filter.Ano, filter.User, anunciantes, bypassAnunciante);
        }

        /// <summary>
        /// Combines three sequential repository reads into one InfoCampanha: header details,
        /// operation codes and per-circuit rows, whose sums become the totals.
        /// </summary>
        public async Task<InfoCampanha> DetalhesCampanha(string table, int idCampanha)
        {
            try
            {
                var detalhes = await _dashboardOohRepository.InfoCampanha(idCampanha);
                var codigosOp = await _dashboardOohRepository.CodigosOp(idCampanha);
                var circuitos = await _dashboardOohRepository.Circuitos(table, idCampanha);

                // Joins the codes with "|", so ["A","B"] becomes "A|B"; a null or empty result
                // gives an empty string.
                detalhes.CodigosOp = (codigosOp == null || codigosOp.Count() == 0) ? string.Empty : string.Join("|", codigosOp);
                detalhes.TotalPontos = circuitos.Sum(s => s.Pontos);
                detalhes.TotalTelas = circuitos.Sum(s => s.Telas);
                detalhes.TotalPrevisto = circuitos.Sum(s => s.Previsto);
                detalhes.TotalRealizado = circuitos.Sum(s => s.Realizado);
                // Share of planned plays that were delivered, e.g. Realizado 450 and Previsto 600
                // give 450 * 100 / 600 = 75. The product is taken before conversion to decimal,
                // and a zero Previsto gives 0 instead of dividing.
                detalhes.TotalPercentual = detalhes.TotalPrevisto == 0 ? 0 : (Convert.ToDecimal(detalhes.TotalRealizado * 100) / detalhes.TotalPrevisto);
                // Materialised with ToList so the returned object holds the rows, not a pending
                // query.
                detalhes.Circuitos = circuitos.ToList();

                return detalhes;
            }
            catch (Exception)
            {
                // Any failure, including a null details object from the repository, yields an
                // empty InfoCampanha, so callers cannot tell an error from a campaign with no
                // data.
                return new InfoCampanha();
            }
        } 

        /// <summary>
        /// Produces every dashboard block for the chosen circuits of one campaign, in a fixed
        /// order: screen totals, the "I"-only invalidation section, city tables, day tables and
        /// chart, hourly parts, maps, then point tables. The day count set early is reused by the
        /// city averages and the hourly query, so the "I" section must run before them.
        /// </summary>
        public async Task<DashboardDados> DadosCircuitos(string table, int idCampanha, int[] idCircuitos)
        {
            try
            {
                var dashboardDados = new DashboardDados();
                var circuitos = await _dashboardOohRepository.Circuitos(table, idCampanha);
                var mediaTempoOP = await _dashboardOohRepository.MediaTempoOP(idCampanha);
                // Screens of only the selected circuits; this feeds the hourly capacity, while
                // totalTelas covers every circuit of the campaign.
                var telasCircuito = circuitos.Where(w => idCircuitos.Contains(w.IdCircuito)).Sum(s => s.Telas);
                var totalTelas = circuitos.Sum(s => s.Telas);
                var totalRealizado = circuitos.Sum(s => s.Realizado);

                // The last argument is 0 here, while DadosInvalidado passes a status id in the
                // same position.
                var circuitoDados = await _dashboardOohRepository.DadosCircuitos(table, idCampanha, idCircuitos, 0);
                if (circuitoDados == null || !circuitoDados.Any())
                    return new DashboardDados();

                // Each group is one date, so this is the number of distinct dates in the rows;
                // Distinct on the groups does not change the count.
                var qtdDias = circuitoDados.GroupBy(g => g.Data).Distinct().Count();

                if (qtdDias == 0)
                    return new DashboardDados();

                // "I" tables add the invalidation indicators and a history chart comparing this
                // campaign with others.
                if (table.StartsWith("I"))
                {
                    // The history list is keyed by the vehicle id of the first row only, so all
                    // rows are taken to share that value.
                    var historicoCampanhas = await _dashboardOohRepository.HistoricoIndicadores(circuitoDados.First().IdVeiculo, idCampanha);
                    // Called with the selected circuits, so these totals match the rest of the
                    // page.
                    var totaisInvalidados = await CalculateTotaisInvalidados(idCampanha, idCircuitos);
                    dashboardDados.IndicadoresInvalidados = totaisInvalidados;

                    // For "I" tables, the day count used below to average screens per day is
                    // replaced by the count from the invalidation totals, when they have days. So
                    // city averages use that divisor, not the dates in circuitoDados.
                    if (totaisInvalidados.QtdDias > 0) qtdDias = totaisInvalidados.QtdDias;

                    // Series labels are the historical campaign ids as strings, sorted in the same
                    // order the loop below uses, so each label lines up with one value in every
                    // chart.
                    var totaisInvalidadosChart = new ChartLine()
                    {
                        SerieName = historicoCampanhas.OrderBy(o => o).Select(s => s.ToString()).ToArray()
                    };

                    var porAtrasoChart = new Chart() { Name = "Por Atraso" };
                    var porDuplicidadeChart = new Chart() { Name = "Por Duplicidade" };
                    var porSemanaChart = new Chart() { Name = "Por Dia Semana" };
                    var porHorarioChart = new Chart() { Name = "Por Horário" };
                    var porTempoOPChart = new Chart() { Name = "Por Tempo OP" };

                    // One repository round trip pair per historical campaign; the empty circuit
                    // array asks for the whole campaign rather than a subset.
                    foreach (var item in historicoCampanhas.OrderBy(o => o))
                    {
                        var totaisInvalidadosHistorico = await CalculateTotaisInvalidados(item, new int[] { });

                        // Each percentage is rounded to a whole number with Math.Round's default
                        // to-even rule (12.5 gives 12, 13.5 gives 14) and stored as a short.
                        porAtrasoChart.Data.Add(Convert.ToInt16(Math.Round(totaisInvalidadosHistorico.PorAtrasoPercentual, 0)));
                        porDuplicidadeChart.Data.Add(Convert.ToInt16(Math.Round(totaisInvalidadosHistorico.PorDuplicidadePercentual, 0)));
                        porSemanaChart.Data.Add(Convert.ToInt16(Math.Round(totaisInvalidadosHistorico.PorSemanaPercentual, 0)));
                        porHorarioChart.Data.Add(Convert.ToInt16(Math.Round(totaisInvalidadosHistorico.PorHorarioPercentual, 0)));
                        porTempoOPChart.Data.Add(Convert.ToInt16(Math.Round(totaisInvalidadosHistorico.PorTempoOpPercentual, 0)));
                    }

                    // The five series are added in a fixed order that the chart consumer sees
                    // as-is.
                    totaisInvalidadosChart.SerieData.Add(porAtrasoChart);
                    totaisInvalidadosChart.SerieData.Add(porDuplicidadeChart);
                    totaisInvalidadosChart.SerieData.Add(porSemanaChart);
                    totaisInvalidadosChart.SerieData.Add(porHorarioChart);
                    totaisInvalidadosChart.SerieData.Add(porTempoOPChart);

                    dashboardDados.TotaisInvalidadosChart = totaisInvalidadosChart;
                }

                // Groups rows by state and city. Screen counts are averaged per day, e.g. 70
                // planned screen-days over 7 days gives 10. The average is divided before
                // conversion to decimal and then taken as a share of all campaign screens.
                var cidadesTelas = circuitoDados.GroupBy(g => new { g.AdminAreaLevel1ShortName, g.AdminAreaLevel2LongName })
                    .Select(s => new CircuitoCidade()
                {
                    Id = Utility.GenarateId(),                    
                    Uf = s.Key.AdminAreaLevel1ShortName,
                    Cidade = s.Key.AdminAreaLevel2LongName,
                    TelasPrevisto = s.Sum(su => su.TelasPrevisto) / qtdDias,                         
                    Previsto = s.Sum(su => su.Previsto),
                    TelasRealizado = s.Sum(su => su.TelasRealizado) / qtdDias,
                    Realizado = s.Sum(su => su.Realizado),
                    Percentual = Convert.ToDecimal(s.Sum(su => su.TelasRealizado) / qtdDias) * 100 / totalTelas
                });

                dashboardDados.CidadesTelas = cidadesTelas;

                var cidadesRealizados = new List<CircuitoCidade>();

                var count = 0;

                // Builds a second city list from the same groups, reusing the CircuitoCidade copy
                // constructor and then giving each copy its own Id and a different percentage.
                foreach (var item in cidadesTelas)
                {
                    cidadesRealizados.Add(new CircuitoCidade(item));
                    cidadesRealizados[count].Id = Utility.GenarateId();
                    // Each city's share of all delivered plays, e.g. 250 of 1000 gives 25; a zero
                    // total gives 0.
                    cidadesRealizados[count].Percentual = totalRealizado == 0 ? 0 : Convert.ToDecimal(item.Realizado) * 100 / totalRealizado;
                    count++;
                }

                dashboardDados.CidadesRealizados = cidadesRealizados;

                // One row per date. DiaOrdenacao in yyyyMMdd form sorts correctly as text, while
                // Dia is the dd/MM/yyyy label with the weekday appended.
                var exibicoesDias = circuitoDados.GroupBy(g => new { g.Data, g.DiaDaSemana 
                }).Select(s => new CircuitoDia()
                {
                    Id = Utility.GenarateId(),
                    DiaOrdenacao = s.Key.Data.ToString("yyyyMMdd"),
                    Dia = $"{s.Key.Data.ToString("dd/MM/yyyy")} ({s.Key.DiaDaSemana})",
                    TelasPrevisto = s.Sum(su => su.TelasPrevisto),
                    Previsto = s.Sum(su => su.Previsto),
                    TelasRealizado = s.Sum(su => su.TelasRealizado),
                    Realizado = s.Sum(su => su.Realizado),
                    Percentual = s.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.Realizado)) * 100 / s.Sum(su => su.Previsto),
                    PercentualTelas = s.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.TelasRealizado)) * 100 / s.Sum(su => su.TelasPrevisto)
                });

                dashboardDados.ExibicoesDias = exibicoesDias;
                // Totals row built by summing the day rows, so its percentages are recomputed from
                // the sums, not averaged from the daily percentages.
                dashboardDados.TotalExibicoesDias = new CircuitoDia()
                {
                    Id = Utility.GenarateId(),
                    Dia = "Totais",
                    TelasPrevisto = exibicoesDias.Sum(su => su.TelasPrevisto),
                    Previsto = exibicoesDias.Sum(su => su.Previsto),
                    TelasRealizado = exibicoesDias.Sum(su => su.TelasRealizado),
                    Realizado = exibicoesDias.Sum(su => su.Realizado),
                    Percentual = exibicoesDias.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(exibicoesDias.Sum(su => su.Realizado)) * 100 / exibicoesDias.Sum(su => su.Previsto),
                    PercentualTelas = exibicoesDias.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(exibicoesDias.Sum(su => su.TelasRealizado)) * 100 / exibicoesDias.Sum(su => su.TelasPrevisto)
                };

                var exibicoesDiasChart = new ChartLine
                {
                    SerieName = exibicoesDias.Select(s => s.Dia).ToArray()
                };

                // The same Realizado values are labelled "Realizadas" for "R" tables and
                // "Inválidas" for any other table.
                var exibicoesDiasChartRealizado = new Chart { Name = table.StartsWith("R") ? "Realizadas" : "Inválidas", Data = exibicoesDias.Select(s => s.Realizado).ToList() };
                var exibicoesDiasChartPrevisto = new Chart { Name = "Previstas", Data = exibicoesDias.Select(s => s.Previsto).ToList() };

                exibicoesDiasChart.SerieData.Add(exibicoesDiasChartRealizado);
                exibicoesDiasChart.SerieData.Add(exibicoesDiasChartPrevisto);

                dashboardDados.ExibicoesDiasChart = exibicoesDiasChart;

                // Starts with all 24 hours, 00:00 to 23:00, so the chart always has a full day
                // even when the repository returns only some hours.
                var circuitoDayPartsCompleto = new List<CircuitoDayParts>();
                for (int i = 0; i < 24; i++)
                {
                    circuitoDayPartsCompleto.Add(new CircuitoDayParts()
                    {
                        Hora = TimeSpan.FromHours(i)
                    });
                }

                // The day count passed here is the one possibly replaced by the invalidation
                // totals above.
                var circuitoDayParts = await _dashboardOohRepository.DayPartsCircuitos(table, idCampanha, idCircuitos, qtdDias);

                // When the repository returns nothing, every hour keeps its default values and no
                // capacity or percentage is set.
                if (circuitoDayParts != null && circuitoDayParts.Any())
                {
                    foreach (var item in circuitoDayPartsCompleto)
                    {
                        // Matched on the exact hour; an hour with no repository row keeps its
                        // default Realizado.
                        var dado = circuitoDayParts.FirstOrDefault(f => f.Hora.Equals(item.Hora));

                        item.Realizado = dado == null ? item.Realizado : dado.Realizado;                      
                        // This is the hourly capacity: plays per screen per hour times the
                        // selected screens. For example, 3600 / 30 = 120, and 120 × 5 screens =
                        // 600. The same value is set on every hour, and 0 with no average time.
                        item.MaxPrevistoNoDia = mediaTempoOP == 0 ? 0 : 3600 / mediaTempoOP * telasCircuito;
                        // With no capacity (no average time or no selected screens) the
                        // percentage is 0.
                        item.PercentualMaxPrevistoNoDia = (item.MaxPrevistoNoDia == 0 ? 0 : Convert.ToDecimal(item.Realizado * 100) / item.MaxPrevistoNoDia);
                    }
                }

                var circuitoDayPartChart = new ChartLine
                {
                    SerieName = circuitoDayPartsCompleto.Select(s => s.HoraFormatada).ToArray()
                };

                var circuitoDayPartRealizado = new Chart { Name = table.StartsWith("R") ? "Realizadas" : "Inválidas", Data = circuitoDayPartsCompleto.Select(s => s.Realizado).ToList() };
                dashboardDados.CircuitoDayParts = circuitoDayPartsCompleto;

                circuitoDayPartChart.SerieData.Add(circuitoDayPartRealizado);
                dashboardDados.CircuitoDayPartsChart = circuitoDayPartChart;
                // The hourly totals row carries only the summed Realizado; its other fields stay
                // at their defaults.
                dashboardDados.TotalCircuitoDayParts = new CircuitoDayParts()
                {
                    Realizado = circuitoDayPartsCompleto.Sum(su => su.Realizado)
                };

                // State map keyed by the lower-cased state id, summing delivered plays per state.
                var circuitoEstadoMap = circuitoDados.GroupBy(g => g.IdAdminAreaLevel1).Select(s => new ChartMap()
                {
                    Uf = s.Key.ToLower(),
                    Key = s.Key.ToLower(),
                    Value = s.Sum(su => su.Realizado)
                });

                dashboardDados.CircuitoEstadoMap = circuitoEstadoMap;

                // City map keeps the state id lower-cased but the city id as returned, so the two
                // maps differ in key casing.
                var circuitoCidadeMap = circuitoDados.GroupBy(g => new { g.IdAdminAreaLevel1, g.IdAdminAreaLevel2 }).Select(s => new ChartMap()
                {
                    Uf = s.Key.IdAdminAreaLevel1.ToLower(),
                    Key = s.Key.IdAdminAreaLevel2,
                    Value = s.Sum(su => su.Realizado)
                });

                dashboardDados.CircuitoCidadeMap = circuitoCidadeMap;

                // Only "R" tables list points with nothing delivered; for other tables
                // PontosNaoReportados is left unset.
                if (table.StartsWith("R"))
                {
                    // A point-day counts as not reported when nothing was delivered, something was
                    // planned and its date is not after the server's current local time, so future
                    // days in the campaign are left out.
                    var pontosNaoReportados = circuitoDados.Where(w => w.Realizado == 0 && w.Previsto > 0 && w.Data <= DateTime.Now).GroupBy(g => new { g.Data, g.DiaDaSemana, g.CodigoPontoOohFiliado, g.Ponto, g.Setor }).Select(s => new CircuitoPonto()
                    {
                        DiaOrdenacao = s.Key.Data.ToString("yyyyMMdd"),
                        Dia = $"{s.Key.Data.ToString("dd/MM/yyyy")} ({s.Key.DiaDaSemana})",
                        Codigo = s.Key.CodigoPontoOohFiliado,
                        Ponto = s.Key.Ponto,
                        Setor = s.Key.Setor,
                        TelasPrevisto = s.Sum(su => su.TelasPrevisto),
                        Previsto = s.Sum(su => su.Previsto),
                        TelasRealizado = s.Sum(su => su.TelasRealizado),
                        Realizado = s.Sum(su => su.Realizado),
                        Percentual = s.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.Realizado)) * 100 / s.Sum(su => su.Previsto),
                        PercentualTelas = s.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.TelasRealizado)) * 100 / s.Sum(su => su.TelasPrevisto)
                    });

                    dashboardDados.PontosNaoReportados = pontosNaoReportados;
                    dashboardDados.TotalPontosNaoReportados = new CircuitoPonto()
                    {
                        Dia = "Totais",
                        TelasPrevisto = pontosNaoReportados.Sum(su => su.TelasPrevisto),
                        Previsto = pontosNaoReportados.Sum(su => su.Previsto),
                        TelasRealizado = pontosNaoReportados.Sum(su => su.TelasRealizado),
                        Realizado = pontosNaoReportados.Sum(su => su.Realizado),
                        Percentual = pontosNaoReportados.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(pontosNaoReportados.Sum(su => su.Realizado)) * 100 / pontosNaoReportados.Sum(su => su.Previsto),
                        PercentualTelas = pontosNaoReportados.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(pontosNaoReportados.Sum(su => su.TelasRealizado)) * 100 / pontosNaoReportados.Sum(su => su.TelasPrevisto)
                    };
                }

                // Reported point-days are the rows with any delivery, grouped by date and point
                // like the not-reported list.
                var pontosReportados = circuitoDados.Where(w => w.Realizado > 0).GroupBy(g => new { g.Data, g.DiaDaSemana, g.CodigoPontoOohFiliado, g.Ponto, g.Setor }).Select(s => new CircuitoPonto()
                {
                    DiaOrdenacao = s.Key.Data.ToString("yyyyMMdd"),
                    Dia = $"{s.Key.Data.ToString("dd/MM/yyyy")} ({s.Key.DiaDaSemana})",
                    Codigo = s.Key.CodigoPontoOohFiliado,
                    Ponto = s.Key.Ponto,
                    Setor = s.Key.Setor,
                    TelasPrevisto = s.Sum(su => su.TelasPrevisto),
                    Previsto = s.Sum(su => su.Previsto),
                    TelasRealizado = s.Sum(su => su.TelasRealizado),
                    Realizado = s.Sum(su => su.Realizado),
                    Percentual = s.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.Realizado)) * 100 / s.Sum(su => su.Previsto),
                    PercentualTelas = s.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.TelasRealizado)) * 100 / s.Sum(su => su.TelasPrevisto)
                });

                // Built from pontosReportados before it is assigned; both enumerate the same
                // deferred query.
                dashboardDados.TotalPontosReportados = new CircuitoPonto()
                {
                    Dia = "Totais",
                    TelasPrevisto = pontosReportados.Sum(su => su.TelasPrevisto),
                    Previsto = pontosReportados.Sum(su => su.Previsto),
                    TelasRealizado = pontosReportados.Sum(su => su.TelasRealizado),
                    Realizado = pontosReportados.Sum(su => su.Realizado),
                    Percentual = pontosReportados.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(pontosReportados.Sum(su => su.Realizado)) * 100 / pontosReportados.Sum(su => su.Previsto),
                    PercentualTelas = pontosReportados.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(pontosReportados.Sum(su => su.TelasRealizado)) * 100 / pontosReportados.Sum(su => su.TelasPrevisto)
                };

                dashboardDados.PontosReportados = pontosReportados;
                return dashboardDados;
            }
            catch (Exception)
            {
                return new DashboardDados();
            }
        } 

        /// <summary>
        /// Combines the invalidation totals with per-status rows for one campaign and circuit set.
        /// For each of the five statuses, the first matching row's count and delivered value are
        /// copied into the matching pair of fields. Statuses with no row keep whatever the totals
        /// object already held.
        /// </summary>
        private async Task<TotaisInvalidados> CalculateTotaisInvalidados(int idCampanha, int[] idCircuitos)
        {
            var totaisInvalidados = await _dashboardOohRepository.DadosCircuitosInvalidados(idCampanha, idCircuitos);
            var realizadoIndicadores = await _dashboardOohRepository.TotalRealizadoPorIndicadores(idCampanha, idCircuitos);

            // If either read returns null, or there are no status rows, a fresh TotaisInvalidados
            // is returned instead.
            if (totaisInvalidados != null && realizadoIndicadores != null && realizadoIndicadores.Count() > 0)
            {
                // Statuses are matched on the enum's GetHashCode, which for an enum gives its
                // underlying integer value.
                var duplicados = realizadoIndicadores.FirstOrDefault(w => w.IdStatusInvalidado == InvalidadoEnum.Duplicado.GetHashCode());

                if (duplicados != null)
                {
                    totaisInvalidados.PorDuplicidade = duplicados.QtdeIndicador;
                    totaisInvalidados.PorDuplicidadeRealizado = duplicados.Realizado;
                }

                var dentroDoTempoOp = realizadoIndicadores.FirstOrDefault(w => w.IdStatusInvalidado == InvalidadoEnum.DentroDoTempoOp.GetHashCode());

                if (dentroDoTempoOp != null)
                {
                    totaisInvalidados.PorTempoOp = dentroDoTempoOp.QtdeIndicador;
                    totaisInvalidados.PorTempoOpRealizado = dentroDoTempoOp.Realizado;
                }

                var posicionadoEmDiaNaoContratado = realizadoIndicadores.FirstOrDefault(w => w.IdStatusInvalidado == InvalidadoEnum.PosicionadoEmDiaNaoContratado.GetHashCode());

                if (posicionadoEmDiaNaoContratado != null)
                {
                    totaisInvalidados.PorSemana = posicionadoEmDiaNaoContratado.QtdeIndicador;
                    totaisInvalidados.PorSemanaRealizado = posicionadoEmDiaNaoContratado.Realizado;
                }

                var posicionadoEmHorarioNaoContratado = realizadoIndicadores.FirstOrDefault(w => w.IdStatusInvalidado == InvalidadoEnum.PosicionadoEmHorarioNaoContratado.GetHashCode());

                if (posicionadoEmHorarioNaoContratado != null)
                {
                    totaisInvalidados.PorHorario = posicionadoEmHorarioNaoContratado.QtdeIndicador;
                    totaisInvalidados.PorHorarioRealizado = posicionadoEmHorarioNaoContratado.Realizado;
                }

                var comAtraso = realizadoIndicadores.FirstOrDefault(w => w.IdStatusInvalidado == InvalidadoEnum.ComAtraso.GetHashCode());

                if (comAtraso != null)
                {
                    totaisInvalidados.PorAtraso = comAtraso.QtdeIndicador;
                    totaisInvalidados.PorAtrasoRealizado = comAtraso.Realizado;
                }

                // Each share is the status count over Total, e.g. PorAtraso 30 of Total 120 gives
                // 25.
                totaisInvalidados.PorDuplicidadePercentual = Convert.ToDecimal(totaisInvalidados.PorDuplicidade)
                        * 100 / totaisInvalidados.Total;

                totaisInvalidados.PorTempoOpPercentual = Convert.ToDecimal(totaisInvalidados.PorTempoOp)
                        * 100 / totaisInvalidados.Total;

                totaisInvalidados.PorSemanaPercentual = Convert.ToDecimal(totaisInvalidados.PorSemana)
                        * 100 / totaisInvalidados.Total;

                totaisInvalidados.PorHorarioPercentual = Convert.ToDecimal(totaisInvalidados.PorHorario)
                        * 100 / totaisInvalidados.Total;

                totaisInvalidados.PorAtrasoPercentual = Convert.ToDecimal(totaisInvalidados.PorAtraso)
                        * 100 / totaisInvalidados.Total;

                // The field is read as a sum, divided by Total and rounded to a whole number, then
                // written back over itself, so calling this step twice on the same object would
                // divide twice.
                totaisInvalidados.MediaQtdDiasAtrasado =
                (int)Math.Round(Convert.ToDecimal(totaisInvalidados.MediaQtdDiasAtrasado) / totaisInvalidados.Total);

                return totaisInvalidados;
            }

            return new TotaisInvalidados();
        }

        /// <summary>
        /// Builds only the point table and its totals for one invalidation status, passing that
        /// status id to the repository where DadosCircuitos passes 0.
        /// </summary>
        public async Task<DashboardDados> DadosInvalidado(string table, int idCampanha, int idStatusInvalidado, int[] idCircuitos)
        {
            try
            {
                var dashboardDados = new DashboardDados();
                // A null result makes GroupBy throw, which the catch below turns into an empty
                // DashboardDados.
                var dadosCircuitos = await _dashboardOohRepository.DadosCircuitos(table, idCampanha, idCircuitos, idStatusInvalidado);

                // Unlike DadosCircuitos, no filter on Realizado is applied; every returned row is
                // grouped by date and point.
                var pontosReportados = dadosCircuitos.GroupBy(g => new { g.Data, g.DiaDaSemana, g.CodigoPontoOohFiliado, g.Ponto, g.Setor }).Select(s => new CircuitoPonto()
                {
                    DiaOrdenacao = s.Key.Data.ToString("yyyyMMdd"),
                    Dia = $"{s.Key.Data.ToString("dd/MM/yyyy")} ({s.Key.DiaDaSemana})",
                    Codigo = s.Key.CodigoPontoOohFiliado,
                    Ponto = s.Key.Ponto,
                    Setor = s.Key.Setor,
                    TelasPrevisto = s.Sum(su => su.TelasPrevisto),
                    Previsto = s.Sum(su => su.Previsto),
                    TelasRealizado = s.Sum(su => su.TelasRealizado),
                    Realizado = s.Sum(su => su.Realizado),
                    Percentual = s.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.Realizado)) * 100 / s.Sum(su => su.Previsto),
                    PercentualTelas = s.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(s.Sum(su => su.TelasRealizado)) * 100 / s.Sum(su => su.TelasPrevisto)
                });

                // Percentages in the totals row are recomputed from the summed values, e.g. 40 of
                // 160 planned gives 25; zero planned gives 0.
                dashboardDados.TotalPontosReportados = new CircuitoPonto()
                {
                    Dia = "Totais",
                    TelasPrevisto = pontosReportados.Sum(su => su.TelasPrevisto),
                    TelasRealizado = pontosReportados.Sum(su => su.TelasRealizado),
                    PercentualTelas = pontosReportados.Sum(su => su.TelasPrevisto) == 0 ? 0 : Convert.ToDecimal(pontosReportados.Sum(su => su.TelasRealizado)) * 100 / pontosReportados.Sum(su => su.TelasPrevisto),
                    Previsto = pontosReportados.Sum(su => su.Previsto),
                    Realizado = pontosReportados.Sum(su => su.Realizado),
                    Percentual = pontosReportados.Sum(su => su.Previsto) == 0 ? 0 : Convert.ToDecimal(pontosReportados.Sum(su => su.Realizado)) * 100 / pontosReportados.Sum(su => su.Previsto)
                };

                dashboardDados.PontosReportados = pontosReportados;
                return dashboardDados;
            }
            catch (Exception)
            {
                // Any failure returns an empty object, matching the other detail methods.
                return new DashboardDados();
            }
        }
    }
}
