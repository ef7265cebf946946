/*
 * Tests the catalogue repositories against rows each test writes into MySQL through Db, reading
 * back certificate lists, controlled-circulation rows, periodicity and sale types, and the
 * free-distribution filters. Every test first deletes the tables it reads and inserts its own
 * rows, so results depend only on that seed. The assembly disables test parallelization, so these
 * deletes cannot collide with another test's seed. Each assertion then pins one selection or
 * ordering rule of a repository method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities._Shared;
using Repository.Certificates;
using Repository.Controladas;
using Repository.Gratuitos;

namespace Tests
{
    public class CatalogTests
    {
        [Fact]
        public async Task CertificatesAreListedPerPlatformWithTheirFileNames()
        {
            // Vehicle 45 has two audited months and one month with a NULL audit flag; affiliate 8
            // is on stand-by; the certificate rows for 46 differ only in their flag.
            Db.MySql(@"DELETE FROM publicacao; DELETE FROM circulacao; DELETE FROM website; DELETE FROM gra_dados_gratuito_planner;
                DELETE FROM ooh_certificado; DELETE FROM dados_complementares; DELETE FROM metricas_certificadas;
                INSERT INTO circulacao VALUES (8), (12);
                INSERT INTO publicacao (codPublicacao, nomePublicacao, codCirculacao) VALUES (45, 'Revista', 8), (46, 'Painel', 12);
                INSERT INTO website (cod_filiado, exibicao, flag_status, flag_stand_by) VALUES (7, 'Portal', 'Y', 'N'), (8, 'Parado', 'Y', 'Y');
                INSERT INTO gra_dados_gratuito_planner (idPublicacao, ano, mes, auditado) VALUES (45, 2016, 3, 'S'), (45, 2016, 11, 'S'), (45, 2016, 12, NULL);
                INSERT INTO ooh_certificado VALUES (46, 2017, 5, 'S'), (46, 2017, 6, 'N');
                INSERT INTO dados_complementares VALUES (7, 2016, 3, NULL), (8, 2016, 3, NULL), (7, 2016, 4, 5), (7, 2017, 4, NULL);
                INSERT INTO metricas_certificadas VALUES (7, '2016-03-10', 'Y'), (8, '2016-03-20', 'Y'), (7, '2016-04-10', 'Y'), (7, '2017-04-10', 'Y')");
            var repository = new CertificatesRepository();

            // Platform 3 is read from the free-distribution rows, platform 4 from websites and
            // platform 6 from the OOH certificate table; the stand-by site 8 is left out of
            // platform 4.
            Assert.Equal(new[] { 45 }, (await repository.FetchListVehicles(3)).Select(v => v.IdVehicle));
            Assert.Equal(new[] { "Portal" }, (await repository.FetchListVehicles(4)).Select(v => v.Vehicle));
            Assert.Equal(new[] { 46 }, (await repository.FetchListVehicles(6)).Select(v => v.IdVehicle));

            // Only the two audited months come back, newest first; the NULL-flagged month is
            // skipped. The file name packs month and year as MMYYYY after the prefix, then the
            // vehicle id.
            Assert.Equal(new[] { "CDG_112016_45.pdf", "CDG_032016_45.pdf" }, (await repository.FetchListCertificates(3, new[] { "45" })).Select(c => c.Certificate));
            // Sorted by file name so the comparison does not hang on database order; affiliate 8
            // is listed here although FetchListVehicles(4) leaves it out.
            var web = (await repository.FetchListCertificates(4, new[] { "7", "8" })).OrderBy(c => c.Certificate);
            // Only the March entries come back for either affiliate, and Period is the first day
            // of that month.
            Assert.Equal(new[] { ("Portal", "certificado_7_2016_03.pdf", new DateTime(2016, 3, 1)), ("Parado", "certificado_8_2016_03.pdf", new DateTime(2016, 3, 1)) },
                web.Select(c => (c.Vehicle, c.Certificate, c.Period)));
            // Only the month flagged 'S' gets a certificate; the 'N' month does not.
            Assert.Equal(new[] { "CDOOH_052017_46.pdf" }, (await repository.FetchListCertificates(6, new[] { "46" })).Select(c => c.Certificate));
            // An empty id list yields null rather than an empty sequence.
            Assert.Null(await repository.FetchListCertificates(3, new string[0]));
        }

        /// <summary>
        /// Builds the filter Post expects: period, the states text kept in permissao, and an
        /// optional list of vehicle ids.
        /// </summary>
        private static Filtros Filtros(int ano, int mes, string estados, params int[] veiculos)
        {
            return new Filtros { periodo = new Periodo { ano = ano, mes = mes }, permissao = new Permissao { estados = estados }, idsVeiculos = veiculos.ToList() };
        }

        [Fact]
        public void ControlledTitlesListPrintAndDigitalRows()
        {
            // Title 2 is the digital edition of title 1; the last circulation row lies outside the
            // July filter used below.
            Db.MySql(@"DELETE FROM publicacao; DELETE FROM circulacao_revista_discriminacao;
                INSERT INTO publicacao VALUES (1, 'Revista Sol', 2, 2, 35, 1, 'A'), (2, 'Revista Sol - Digital', 2, 11, 35, 1, 'A'), (3, 'Boletim', 3, 5, 33, 2, 'A');
                INSERT INTO circulacao_revista_discriminacao VALUES (1, 2015, 1, 2015, 12, 1, 1, 'Indústria', 10, 100), (2, 2015, 6, 2015, 8, 2, 1, 'Gerentes', 4, 40),
                    (3, 2015, 7, 2015, 7, 1, 1, 'Comércio', 2, 20), (1, 2016, 1, 2016, 12, 1, 1, 'Fora', 1, 1)");
            var repository = new ListaVeiculosDiscriminacaoRepository();

            // The digital title's row is reported under vehicle 1 with format 2 and the base
            // title's name, and title 3 gets a suffix on its name.
            var rows = repository.Post(Filtros(2015, 7, "0,0,0")).ToList();
            Assert.Equal(new[] { (1, 1, "Revista Sol"), (3, 1, "Boletim - Extraordinária"), (1, 2, "Revista Sol") }, rows.Select(r => (r.idVeiculo, r.idTipoFormato, r.veiculo)));
            // The period end is given as the first day of the row's end month.
            Assert.Equal(new DateTime(2015, 12, 1), rows[0].periodoFinal);
            // The third row comes from a circulation row of type 2, which carries this
            // description.
            Assert.Equal("Discriminação de Cargos e Especialidades", rows[2].descricaoTipoDiscriminacao);

            // A state code keeps only titles of that state, here title 3.
            Assert.Equal(new[] { 3 }, repository.Post(Filtros(2015, 7, "33")).Select(r => r.idVeiculo));
            Assert.Equal(3, repository.Post(Filtros(2015, 7, "33; DROP TABLE publicacao")).Count());
            // Post needs permissao; leaving it null throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => repository.Post(new Filtros { periodo = new Periodo { ano = 2015, mes = 7 } }));
            // With no states but vehicle 1 chosen, both its print and digital rows come back.
            Assert.Equal(new[] { 1, 1 }, repository.Post(Filtros(2015, 7, null, 1)).Select(r => r.idVeiculo));
            // In December only the row running through the whole year still covers the period.
            Assert.Equal(new[] { "Indústria" }, repository.Post(Filtros(2015, 12, "0,0,0")).Select(r => r.discriminacao));
        }

        [Fact]
        public void PeriodicityAndSaleTypes()
        {
            // Publication 3 uses a circulation type that has no matching periodo_certificados row,
            // and type 2 has a later month for publication 2 as well.
            Db.MySql(@"DELETE FROM publicacao; DELETE FROM circulacao_revista; DELETE FROM tipo_periodicidade; DELETE FROM periodo_certificados;
                INSERT INTO publicacao (codPublicacao, nomePublicacao, codCirculacao) VALUES (1, 'Sol', 2), (2, 'Lua', 3), (3, 'Fora', 8);
                INSERT INTO tipo_periodicidade VALUES (1, 'Mensal'), (2, 'Semanal');
                INSERT INTO periodo_certificados VALUES (3, 2017, 1), (3, 2016, 3);
                INSERT INTO circulacao_revista VALUES (1, 1, 2015, 9), (1, 1, 2016, 2), (2, 2, 2015, 6), (2, 2, 2016, 6), (3, 2, 2016, 1), (1, 1, 2015, 4)");

            // Sorted by id so the first entry is the monthly type.
            var tipos = new TipoPeriodicidadeRepository().Get().OrderBy(t => t.idTipoPeriodicidade).ToList();

            // ultimoMesAno is the latest counted month as YYYYMM; for the weekly type the later
            // row of publication 2 and the row of publication 3 are not counted.
            Assert.Equal(new[] { ("Mensal", "201602"), ("Semanal", "201506") }, tipos.Select(t => (t.descricaoTipoPeriodicidade, t.ultimoMesAno)));
            // periodoFinal turns ultimoMesAno into a three-letter Portuguese month and the year
            // behind a fixed prefix.
            Assert.Equal("* Disponível até: Fev/2016", tipos[0].periodoFinal);
            // No sale-type rows are seeded, and ids 5 then 4 are expected in that order.
            Assert.Equal(new[] { 5, 4 }, new TipoVendaRepository().Get().Select(t => t.idTipoVenda));
        }

        [Fact]
        public void FreeDistributionFiltersListGetAndFilterByMonth()
        {
            // Only one publication has planner rows, one per month, each with its own state,
            // region and point type.
            Db.MySql(@"DELETE FROM geo_uf_cods; DELETE FROM geo_regions; DELETE FROM gra_tipo_ponto; DELETE FROM tipo_publicacao; DELETE FROM publicacao; DELETE FROM gra_dados_gratuito_planner;
                INSERT INTO geo_uf_cods VALUES (35, 'São Paulo'), (33, 'Rio de Janeiro');
                INSERT INTO geo_regions VALUES (1, 'Sudeste'), (2, 'Sul');
                INSERT INTO gra_tipo_ponto VALUES (1, 'Metrô'), (2, 'Banca');
                INSERT INTO tipo_publicacao VALUES (20, 'Gratuitas - Ambiente Interno'), (21, 'Gratuitas - Ambiente Externo');
                INSERT INTO publicacao (codPublicacao, nomePublicacao, codTipoPublicacao) VALUES (45, 'Metro News', 21);
                INSERT INTO gra_dados_gratuito_planner (idPublicacao, ano, mes, idUf, idRegiao, idTipoPonto) VALUES (45, 2016, 3, 35, 1, 2), (45, 2016, 4, 33, 2, 1)");
            // Only the period is set, so these Post calls run without permissao.
            var filtros = new Filtros { periodo = new Periodo { ano = 2016, mes = 3 } };

            var estados = new EstadoRepository();
            // Get sorts by name, so Rio comes before São Paulo despite its higher code.
            Assert.Equal(new[] { "Rio de Janeiro", "São Paulo" }, estados.Get().Select(e => e.descricaoEstado));
            Assert.Equal("Rio de Janeiro", estados.Get(33).descricaoEstado);
            // Post keeps only entries used by planner rows of the filtered month, here the March
            // row.
            Assert.Equal(new[] { 35 }, estados.Post(filtros).Select(e => e.idEstado));

            var regioes = new RegiaoRepository();
            Assert.Equal(new[] { "Sudeste", "Sul" }, regioes.Get().Select(r => r.descricaoRegiao));
            Assert.Equal("Sul", regioes.Get(2).descricaoRegiao);
            Assert.Equal(new[] { 1 }, regioes.Post(filtros).Select(r => r.idRegiao));

            var pontos = new TipoPontoRepository();
            Assert.Equal(new[] { "Banca", "Metrô" }, pontos.Get().Select(p => p.descricaoTipoPonto));
            Assert.Equal("Metrô", pontos.Get(1).descricaoTipoPonto);
            Assert.Equal(new[] { 2 }, pontos.Post(filtros).Select(p => p.idTipoPonto));

            var veiculos = new TipoVeiculoRepository();
            // The common prefix of the publication type names is dropped and the rest sorted.
            Assert.Equal(new[] { "Externo", "Interno" }, veiculos.Get().Select(v => v.descricaoTipoVeiculo));
            Assert.Equal("Interno", veiculos.Get(20).descricaoTipoVeiculo);
            Assert.Equal(new[] { 21 }, veiculos.Post(filtros).Select(v => v.idTipoVeiculo));
            // A month without planner rows gives an empty list.
            Assert.Empty(veiculos.Post(new Filtros { periodo = new Periodo { ano = 2016, mes = 5 } }));
        }
    }
}
