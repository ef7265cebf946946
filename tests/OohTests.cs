/*
 * Tests the OOH campaign code: the operation-code panel repository, the campaign report and the
 * dashboard service that totals planned, realized and invalidated exhibitions. The constructor
 * reseeds every SQL Server table these tests read; xUnit builds a new instance for each test, so
 * each starts from the same rows even when a test deletes some. Campaign 10 is the one with
 * planned, realized and invalidated data, while the other campaigns differ from it in month,
 * status, vehicle or circuit to test who sees what. Dashboard assertions trace sums and
 * percentages from these seeded rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities._Shared;
using Entities.Ooh;
using Repository.CodigosOp;
using Repository.Ooh;
using Services.Ooh;

namespace Tests
{
    public class OohTests
    {
        /// <summary>
        /// Runs before every test, since xUnit creates a fresh instance per test method.
        /// </summary>
        public OohTests()
        {
            // Company links map ids 1 and 2 to companies 30 and 31, used by vehicles 100 and 101;
            // circuit 3 is the only one with a zero flag.
            Db.Sql(@"DELETE FROM [dbo].[Company]; DELETE FROM [dbo].[Veiculo]; DELETE FROM [dbo].[VeiculoPI]; DELETE FROM [dbo].[StatusCampanha];
                DELETE FROM [dbo].[Circuito]; DELETE FROM [dbo].[Campanha]; DELETE FROM [dbo].[CampanhaOp]; DELETE FROM [dbo].[CampanhaCircuito];
                DELETE FROM [dbo].[CampanhaChanges]; DELETE FROM [dbo].[CampanhaDashboardPrevisto]; DELETE FROM [dbo].[CampanhaDashboardRealizado];
                DELETE FROM [dbo].[CampanhaDashboardInvalidado]; DELETE FROM [dbo].[AnuncianteResponsavel]; DELETE FROM [dbo].[CampanhaRelatorio];
                INSERT INTO [dbo].[Company] VALUES (1, 30), (2, 31);
                INSERT INTO [dbo].[Veiculo] VALUES (100, 1, 'Painéis SA', 'midia@paineis.com'), (101, 2, 'Telas SA', 'contato@telas.com');
                INSERT INTO [dbo].[VeiculoPI] VALUES (200, 'Painéis PI');
                INSERT INTO [dbo].[StatusCampanha] VALUES (1, 'Rascunho'), (3, 'Aguardando envio códigos'), (5, 'Ativa');
                INSERT INTO [dbo].[Circuito] VALUES (1, 1), (2, 1), (3, 0);
                INSERT INTO [dbo].[CampanhaCircuito] VALUES (10, 1), (10, 2), (11, 1), (12, 1), (13, 3);
                INSERT INTO [dbo].[AnuncianteResponsavel] VALUES (500, 40, 70, 0), (501, 30, 71, 1), (502, 30, 71, 0);
                INSERT INTO [dbo].[CampanhaChanges] VALUES (10, 3, '2026-02-20'), (10, 5, '2026-02-28');
                INSERT INTO [dbo].[CampanhaRelatorio] VALUES ('2026-01-01', 10, 20, 300), ('2026-02-01', 12, 25, 400)");
            // Passing an array to Dapper runs the insert once per element.
            var campanha = "INSERT INTO [dbo].[Campanha] VALUES (@id, @veiculo, 200, 'Verão', @anunciante, 'Sorvetes', 'Gelato', 'Agência X', 1, 40, '2026-02-01', @status, '2026-02-01', @inicio, @fim, 'PI-1')";
            // Campaign 10 is the only active one in March; 9 is in February, 11 and 13 in April,
            // and 12 is still a draft.
            Db.Sql(campanha, new[]
            {
                new { id = 10, veiculo = 100, anunciante = 500, status = 5, inicio = new DateTime(2026, 3, 1), fim = new DateTime(2026, 3, 3) },
                new { id = 9, veiculo = 100, anunciante = 500, status = 5, inicio = new DateTime(2026, 2, 1), fim = new DateTime(2026, 2, 2) },
                new { id = 11, veiculo = 101, anunciante = 600, status = 3, inicio = new DateTime(2026, 4, 1), fim = new DateTime(2026, 4, 2) },
                new { id = 12, veiculo = 100, anunciante = 500, status = 1, inicio = new DateTime(2026, 3, 1), fim = new DateTime(2026, 3, 2) },
                new { id = 13, veiculo = 100, anunciante = 500, status = 5, inicio = new DateTime(2026, 4, 1), fim = new DateTime(2026, 4, 2) }
            });
            // Two operation codes for campaign 10 with times 15 and 20.
            Db.Sql("INSERT INTO [dbo].[CampanhaOp] VALUES (10, 'OP1', 15, 1), (10, 'OP2', 20, 1)");
            // Each point is inserted with the same number as point, circuit and screen ids.
            var previsto = "INSERT INTO [dbo].[CampanhaDashboardPrevisto] VALUES (@data, @dia, 10, @ponto, @ponto, @circuito, @ponto, @codigo, @nome, 'Setor', @uf, @uf, @estado, @cidadeId, @cidade, 0, 2, @telas, @telas, @telas, @previsto)";
            // Two days by two points gives four planned rows: point 1 in SP plans 100 on 2
            // screens, point 2 in RJ plans 50 on 1 screen, 300 in all.
            Db.Sql(previsto, new[] { 1, 2 }.SelectMany(d => new[]
            {
                new { data = new DateTime(2026, 3, d), dia = d == 1 ? "domingo" : "segunda", ponto = 1, circuito = "Centro", codigo = "P1", nome = "Praça", uf = "SP", estado = "São Paulo", cidadeId = "SP-SAO", cidade = "São Paulo", telas = 2, previsto = 100 },
                new { data = new DateTime(2026, 3, d), dia = d == 1 ? "domingo" : "segunda", ponto = 2, circuito = "Zona Sul", codigo = "P2", nome = "Avenida", uf = "RJ", estado = "Rio de Janeiro", cidadeId = "RJ-RIO", cidade = "Rio de Janeiro", telas = 1, previsto = 50 }
            }));
            // Realized 150 in all: point 1 has 60 and 20 on the first day and 40 on the second,
            // point 2 only 30 on the first day.
            Db.Sql("INSERT INTO [dbo].[CampanhaDashboardRealizado] VALUES (@data, @hora, 10, @ponto, @ponto, @telas, @realizado)", new[]
            {
                new { data = new DateTime(2026, 3, 1), hora = TimeSpan.FromHours(8), ponto = 1, telas = 2, realizado = 60 },
                new { data = new DateTime(2026, 3, 1), hora = TimeSpan.FromHours(9), ponto = 1, telas = 2, realizado = 20 },
                new { data = new DateTime(2026, 3, 2), hora = TimeSpan.FromHours(8), ponto = 1, telas = 2, realizado = 40 },
                new { data = new DateTime(2026, 3, 1), hora = TimeSpan.FromHours(8), ponto = 2, telas = 1, realizado = 30 }
            });
            // Campaign 10 has four invalid rows with statuses 1, 5, 1 and 3 worth 10, 5, 4 and 6;
            // campaign 9 has two.
            Db.Sql("INSERT INTO [dbo].[CampanhaDashboardInvalidado] VALUES (@data, @hora, @campanha, @ponto, @ponto, @telas, @realizado, @status, @atraso, @realizado)", new[]
            {
                new { data = new DateTime(2026, 3, 1), hora = TimeSpan.FromHours(8), campanha = 10, ponto = 1, telas = 2, realizado = 10, status = 1, atraso = 0 },
                new { data = new DateTime(2026, 3, 1), hora = TimeSpan.FromHours(9), campanha = 10, ponto = 1, telas = 2, realizado = 5, status = 5, atraso = 3 },
                new { data = new DateTime(2026, 3, 2), hora = TimeSpan.FromHours(8), campanha = 10, ponto = 2, telas = 1, realizado = 4, status = 1, atraso = 0 },
                new { data = new DateTime(2026, 3, 2), hora = TimeSpan.FromHours(10), campanha = 10, ponto = 1, telas = 2, realizado = 6, status = 3, atraso = 0 },
                new { data = new DateTime(2026, 2, 1), hora = TimeSpan.FromHours(8), campanha = 9, ponto = 1, telas = 1, realizado = 8, status = 4, atraso = 0 },
                new { data = new DateTime(2026, 2, 1), hora = TimeSpan.FromHours(9), campanha = 9, ponto = 1, telas = 1, realizado = 2, status = 2, atraso = 0 }
            });
        }

        [Fact]
        public async Task OperationCodesPanelFindsResponsiblesAndReplacesCodes()
        {
            var repository = new CodigosOpPainelRepository();
            var veiculo = new User { IdCompany = 30, IdUsername = 71, IdProfile = 3, Email = "midia@paineis.com" };

            // The vehicle profile 3 picks the responsible row flagged 1 for company 30 and user
            // 71, while profile 1 picks the row flagged 0.
            Assert.Equal(new[] { 501 }, await repository.GetIdAnunciantes(veiculo));
            Assert.Equal(new[] { 502 }, await repository.GetIdAnunciantes(new User { IdCompany = 30, IdUsername = 71, IdProfile = 1 }));
            // A null user yields null.
            Assert.Null(await repository.GetIdAnunciantes(null));
            // The check passes only when the e-mail belongs to a vehicle of the user's own
            // company; company 31 fails with the same address.
            Assert.True(await repository.CheckUsuarioOOHVeiculoResponsavel(veiculo));
            Assert.False(await repository.CheckUsuarioOOHVeiculoResponsavel(new User { IdCompany = 31, Email = "midia@paineis.com" }));

            // The update replaces every code of the campaign, so OP1 and OP2 are gone afterwards.
            Assert.True(await repository.CodigosOpUpdate(10, new[] { new CampanhaOp { IdCampanha = 10, CodigoOp = "OP3", Tempo = 15 } }));
            Assert.Equal(new[] { ("OP3", 15) }, (await repository.CampanhaOp(10)).Select(c => (c.CodigoOp, c.Tempo)));
            // A code far longer than the others, used to make the second insert of the update
            // fail.
            var tooLong = new CampanhaOp { IdCampanha = 10, CodigoOp = "OP5 " + new string('0', 50), Tempo = 15 };
            // When one code fails the call returns false and neither code is stored; OP3 stays as
            // it was.
            Assert.False(await repository.CodigosOpUpdate(10, new[] { new CampanhaOp { IdCampanha = 10, CodigoOp = "OP4", Tempo = 15 }, tooLong }));
            Assert.Equal(new[] { "OP3" }, (await repository.CampanhaOp(10)).Select(c => c.CodigoOp));
            // An empty list succeeds and removes every code.
            Assert.True(await repository.CodigosOpUpdate(10, new CampanhaOp[0]));
            Assert.Empty(await repository.CampanhaOp(10));
        }

        [Fact]
        public async Task CampaignsOfTheCompanyOrAllForCompany47AndProfile2()
        {
            var repository = new CodigosOpPainelRepository();

            // Of the campaigns linking vehicle 100 and advertiser 500 only campaign 10 comes back,
            // with its vehicle, PI vehicle, status name and code count.
            var own = (await repository.Campanhas(new User { IdCompany = 30, IdProfile = 3 }, new List<int> { 500 }, false)).Single();
            Assert.Equal((10, "Painéis SA", "Painéis PI", "Ativa", 2), (own.IdCampanha, own.Veiculo, own.VeiculoPI, own.StatusCampanha, own.QtdCodigosOp));
            Assert.Empty(await repository.Campanhas(new User { IdCompany = 30, IdProfile = 3 }, new List<int> { 501 }, false));
            // An empty advertiser list returns nothing while the last argument is false; set to
            // true it lifts the advertiser limit.
            Assert.Empty(await repository.Campanhas(new User { IdCompany = 30, IdProfile = 3 }, new List<int>(), false));
            Assert.Equal(10, (await repository.Campanhas(new User { IdCompany = 30, IdProfile = 3 }, new List<int>(), true)).Single().IdCampanha);
            // Company 47, and profile 2 in any company, see the campaigns of every vehicle, here
            // 10 and 11.
            Assert.Equal(new[] { 10, 11 }, (await repository.Campanhas(new User { IdCompany = 47, IdProfile = 3 }, null, false)).Select(c => c.IdCampanha).OrderBy(i => i));
            Assert.Equal(new[] { 10, 11 }, (await repository.Campanhas(new User { IdCompany = 31, IdProfile = 2 }, null, false)).Select(c => c.IdCampanha).OrderBy(i => i));
            // A null user yields null.
            Assert.Null(await repository.Campanhas(null, null, false));
        }

        [Fact]
        public void CampaignReportMarksTheLastRowActive()
        {
            // The two report rows come back in table order.
            var report = new CampaignReportOohRepository().Get().ToList();

            Assert.Equal(new[] { 300, 400 }, report.Select(r => r.QtdeExibicoes));
            // Only the last row gets the "active" class; the others keep null.
            Assert.Equal(new[] { null, "active" }, report.Select(r => r.Css));
            Assert.Equal(new DateTime(2026, 2, 1), report[1].DataCampanha);
        }

        /// <summary>
        /// The service takes month and year as text and returns dynamic items, so Id is cast.
        /// </summary>
        private static async Task<List<int>> DashboardCampaigns(User user)
        {
            var campaigns = await new DashboardOohServices().Campanhas(new FilterDashboard { User = user, Mes = "3", Ano = "2026" });
            return campaigns.Select(c => (int)c.Id).ToList();
        }

        [Fact]
        public async Task DashboardCampaignsFollowAdvertiserAndVehicleRules()
        {
            var services = new DashboardOohServices();
            // Company 47 sees all campaigns, but in March only campaign 10 qualifies; Obs joins
            // start and end dates in day/month/year form.
            var all = (await services.Campanhas(new FilterDashboard { User = new User { IdCompany = 47, IdProfile = 1 }, Mes = "3", Ano = "2026" })).Single();

            Assert.Equal(("Campanha - 10", "01/03/2026 a 03/03/2026"), ((string)all.Descricao, (string)all.Obs));
            // An advertiser user sees campaigns of the advertisers it is responsible for; user 72
            // has no such row.
            Assert.Equal(new[] { 10 }, await DashboardCampaigns(new User { IdCompany = 40, IdUsername = 70, IdProfile = 1 }));
            Assert.Empty(await DashboardCampaigns(new User { IdCompany = 40, IdUsername = 72, IdProfile = 1 }));
            // A vehicle user without responsible rows is matched by the e-mail of its company's
            // vehicle.
            Assert.Equal(new[] { 10 }, await DashboardCampaigns(new User { IdCompany = 30, IdUsername = 73, IdProfile = 3, Email = "midia@paineis.com" }));
            Assert.Empty(await DashboardCampaigns(new User { IdCompany = 30, IdUsername = 73, IdProfile = 3, Email = "outro@x.com" }));
            // User 71, which has responsible rows under company 30, gets nothing even with the
            // vehicle e-mail.
            Assert.Empty(await DashboardCampaigns(new User { IdCompany = 30, IdUsername = 71, IdProfile = 3, Email = "midia@paineis.com" }));
        }

        [Fact]
        public async Task DashboardPeriodInformationAndCampaignDetails()
        {
            var services = new DashboardOohServices();

            var period = await services.GetPeriod();
            // The last year follows the current date, so it is read from DateTime.Today.
            Assert.Equal((1, 2017, DateTime.Today.Year), (period.primeiroMes, period.primeiroAno, period.ultimoAno));
            Assert.Equal(2, ((IEnumerable<object>)await services.GetInformacao()).Count());

            var detalhes = await services.DetalhesCampanha("Realizado", 10);
            // Dias counts both ends of the range, the codes are joined with "|", and activation is
            // the date of the change to status 5, not the earlier change to status 3.
            Assert.Equal(("01/03/2026 a 03/03/2026", 3, "OP1|OP2", new DateTime(2026, 2, 28)), (detalhes.Periodo, detalhes.Dias, detalhes.CodigosOp, detalhes.DataAtivacao));
            // The vehicle shown is the PI vehicle, not the name from the vehicle table.
            Assert.Equal("Painéis PI", detalhes.Veiculo);
            // Points 2 and screens 2 plus 1; planned 300 and realized 150 give 50 percent.
            Assert.Equal((2, 3, 300, 150, 50m), (detalhes.TotalPontos, detalhes.TotalTelas, detalhes.TotalPrevisto, detalhes.TotalRealizado, detalhes.TotalPercentual));
            // Circuit 1 realized 120 of its 200 planned gives 60; circuit 2 realized 30 of 100
            // gives 30.
            Assert.Equal(new[] { 60m, 30m }, detalhes.Circuitos.OrderBy(c => c.IdCircuito).Select(c => c.Percentual));
        }

        [Fact]
        public async Task DashboardDataForRealizado()
        {
            var dados = await new DashboardOohServices().DadosCircuitos("Realizado", 10, new[] { 1, 2 });

            var cidades = dados.CidadesTelas.OrderBy(c => c.Uf).ToList();
            // RJ planned one screen but none reports in this count, while its 30 exhibitions still
            // add up.
            Assert.Equal(new[] { ("RJ", 1, 0, 30), ("SP", 2, 2, 120) }, cidades.Select(c => (c.Uf, c.TelasPrevisto, c.TelasRealizado, c.Realizado)));
            Assert.Equal(200m / 3, cidades[1].Percentual);
            // Each state's share of all realized: 30 of 150 is 20, 120 of 150 is 80.
            Assert.Equal(new[] { 20m, 80m }, dados.CidadesRealizados.OrderBy(c => c.Uf).Select(c => c.Percentual));
            // A day label is the date plus the weekday stored with the planned rows; the first day
            // sums 60, 20 and 30 to 110.
            Assert.Equal(new[] { ("01/03/2026 (domingo)", 110, 150), ("02/03/2026 (segunda)", 40, 150) }, dados.ExibicoesDias.Select(d => (d.Dia, d.Realizado, d.Previsto)));
            Assert.Equal((150, 300, 50m), (dados.TotalExibicoesDias.Realizado, dados.TotalExibicoesDias.Previsto, dados.TotalExibicoesDias.Percentual));
            Assert.Equal("Realizadas", dados.ExibicoesDiasChart.SerieData[0].Name);

            // One entry per hour, indexed by hour.
            Assert.Equal(24, dados.CircuitoDayParts.Count);
            var oito = dados.CircuitoDayParts[8];
            // Hour 8 averages over the two days: 60, 40 and 30 make 130, halved to 65.
            Assert.Equal(("08:00", 65, 633), (oito.HoraFormatada, oito.Realizado, oito.MaxPrevistoNoDia));
            // An hour with no rows reports zero rather than being skipped.
            Assert.Equal(0, dados.CircuitoDayParts[7].Realizado);
            // The total adds the hourly averages, 65 for hour 8 and 10 for hour 9.
            Assert.Equal(75, dados.TotalCircuitoDayParts.Realizado);
            // Map keys are lower-case state codes with the realized sums.
            Assert.Equal(new[] { ("rj", 30), ("sp", 120) }, dados.CircuitoEstadoMap.OrderBy(m => m.Key).Select(m => (m.Key, m.Value)));

            // P2 was planned on the second day but reported nothing.
            Assert.Equal(("02/03/2026 (segunda)", "P2"), (dados.PontosNaoReportados.Single().Dia, dados.PontosNaoReportados.Single().Codigo));
            // The three point-day pairs that reported, totalling 150.
            Assert.Equal(3, dados.PontosReportados.Count());
            Assert.Equal(150, dados.TotalPontosReportados.Realizado);

            // No circuit selected reads every circuit, with no selected screens to give a capacity.
            dados = await new DashboardOohServices().DadosCircuitos("Realizado", 10, new int[0]);
            // Realized figures stay the same, while capacity and its percentage fall to zero
            // instead of failing.
            Assert.Equal((150, 65, 0, 0m), (dados.TotalExibicoesDias.Realizado, dados.CircuitoDayParts[8].Realizado, dados.CircuitoDayParts[8].MaxPrevistoNoDia, dados.CircuitoDayParts[8].PercentualMaxPrevistoNoDia));
            // With the operation codes removed the hourly capacity is zero as well.
            Db.Sql("DELETE FROM [dbo].[CampanhaOp]");
            dados = await new DashboardOohServices().DadosCircuitos("Realizado", 10, new[] { 1, 2 });
            Assert.Equal((65, 0), (dados.CircuitoDayParts[8].Realizado, dados.CircuitoDayParts[8].MaxPrevistoNoDia));
        }

        [Fact]
        public async Task DashboardDataForInvalidadoWithIndicatorHistory()
        {
            var dados = await new DashboardOohServices().DadosCircuitos("Invalidado", 10, new[] { 1, 2 });

            var totais = dados.IndicadoresInvalidados;
            // Four invalid rows over two days for campaign 10.
            Assert.Equal((2, 4, 1), (totais.QtdDias, totais.Total, totais.MediaQtdDiasAtrasado));
            // Statuses 1, 5 and 3 give one half, one quarter and one quarter of the four rows; no
            // row falls under the hour rule.
            Assert.Equal((50m, 25m, 25m, 0m), (totais.PorDuplicidadePercentual, totais.PorAtrasoPercentual, totais.PorSemanaPercentual, totais.PorHorarioPercentual));
            // Duplicate sums the two status 1 rows, 10 plus 4.
            Assert.Equal((14, 5, 6), (totais.PorDuplicidadeRealizado, totais.PorAtrasoRealizado, totais.PorSemanaRealizado));

            var chart = dados.TotaisInvalidadosChart;
            // One series point per campaign with invalid rows, 9 then 10.
            Assert.Equal(new[] { "9", "10" }, chart.SerieName);
            Assert.Equal(new[] { "Por Atraso", "Por Duplicidade", "Por Dia Semana", "Por Horário", "Por Tempo OP" }, chart.SerieData.Select(s => s.Name));
            // Each value is the rule's share of that campaign's rows; campaign 9's two rows split
            // 50 and 50 between hour and operation time.
            Assert.Equal(new[] { new[] { 0, 25 }, new[] { 0, 50 }, new[] { 0, 25 }, new[] { 50, 0 }, new[] { 50, 0 } }, chart.SerieData.Select(s => s.Data.ToArray()));

            Assert.Equal("Inválidas", dados.ExibicoesDiasChart.SerieData[0].Name);
            // In this mode the daily totals sum the invalid exhibitions, 10, 5, 4 and 6.
            Assert.Equal(25, dados.TotalExibicoesDias.Realizado);
            // Unreported points are only computed for the realized mode.
            Assert.Null(dados.PontosNaoReportados);

            // With no indicator rows the screens are averaged over the planned days.
            Db.Sql("DELETE FROM [dbo].[CampanhaDashboardInvalidado] WHERE [IdCampanha] = 10");
            // With no invalid rows the screens are still filled, giving 1 for RJ and 2 for SP.
            dados = await new DashboardOohServices().DadosCircuitos("Invalidado", 10, new[] { 1, 2 });
            Assert.Equal(new[] { 1, 2 }, dados.CidadesTelas.OrderBy(c => c.Uf).Select(c => c.TelasPrevisto));
        }

        [Fact]
        public async Task DashboardInvalidatedPointsOfOneIndicator()
        {
            var services = new DashboardOohServices();

            // Only rows of indicator 1 are listed, one per point.
            var dados = await services.DadosInvalidado("Invalidado", 10, 1, new[] { 1, 2 });

            Assert.Equal(new[] { ("P1", 10), ("P2", 4) }, dados.PontosReportados.Select(p => (p.Codigo, p.Realizado)));
            Assert.Equal((14, 150), (dados.TotalPontosReportados.Realizado, dados.TotalPontosReportados.Previsto));
            // An unknown campaign leaves CidadesTelas null.
            Assert.Null((await services.DadosCircuitos("Realizado", 99, new[] { 1 })).CidadesTelas);
        }
    }
}
