/*
 * Tests the membership application flow. AssocieRepository saves and reads applications,
 * AssociePainelRepository lists them and changes their status, AssocieStatusRepository lists
 * statuses, and AssocieValorRepository reads fee figures. Before each test the constructor empties
 * the [dbo] application tables and website list and reseeds three statuses. Application builds the
 * request every test posts. The approval tests also check the MySQL company and website rows that
 * approval is expected to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Associe;
using Repository.Associe;

namespace Tests
{
    public class AssocieTests
    {
        public AssocieTests()
        {
            Db.Sql(@"DELETE FROM [dbo].[Associe]; DELETE FROM [dbo].[associeResponsavel]; DELETE FROM [dbo].[associeVeiculo]; DELETE FROM [dbo].[website];
                DELETE FROM [dbo].[AssocieStatus]; INSERT INTO [dbo].[AssocieStatus] VALUES (1, 'Novo'), (2, 'Em análise'), (3, 'Aprovado')");
        }

        /// <summary>
        /// Each title becomes one Veiculo carrying the given contribution and a launch date of
        /// 2020-01-01. With no titles the vehicle list is empty, which the refusal test relies on.
        /// </summary>
        private static Associe Application(long protocolo, string contribuicao, params string[] titulos)
        {
            return new Associe
            {
                Pedido = new Pedido { Protocolo = protocolo, DataHoraSolicitacao = new DateTime(2026, 3, 2, 10, 30, 0), IdFiliacao = 4, Filiacao = "Novo associado", RazaoSocial = "Editora Sol", WebsiteEmpresa = "https://www.sol.com.br", Estados = "SP,RJ" },
                Responsaveis = new List<Responsavel> { new Responsavel { Nome = "Ana", Email = "ana@sol.com.br" }, new Responsavel { Nome = "Bia" } },
                Veiculos = titulos.Select(t => new Veiculo { Titulo = t, Contribuicao = contribuicao, DataLancamento = new DateTime(2020, 1, 1) }).ToList()
            };
        }

        [Fact]
        public void ApplicationIsSavedAndReadBack()
        {
            var repository = new AssocieRepository();

            Assert.Equal("OK", repository.Post(Application(1001, "Regional e Web Sites", "Sol Diário", "Sol Web")));
            Assert.Equal("OK", repository.Post(Application(1002, "Nacional", "Lua")));

            var associe = repository.Get(1001);
            Assert.Equal("Editora Sol", associe.Pedido.RazaoSocial);
            Assert.Equal("Novo", associe.Pedido.AssocieStatus);
            // The request time, 10:30 on the request date, is expected to come back exactly.
            Assert.Equal(new DateTime(2026, 3, 2, 10, 30, 0), associe.Pedido.DataHoraSolicitacao);
            Assert.Equal("SP,RJ", associe.Pedido.Estados);
            Assert.Equal(new[] { "Ana", "Bia" }, associe.Responsaveis.Select(r => r.Nome));
            Assert.Equal(new[] { "Sol Diário", "Sol Web" }, associe.Veiculos.Select(v => v.Titulo));
            Assert.Equal(new DateTime(2020, 1, 1), associe.Veiculos[0].DataLancamento);
            // Both requests send Estados "SP,RJ", but only 1001 has the contribution "Regional e
            // Web Sites". The test expects Estados to be dropped for "Nacional".
            Assert.Null(repository.Get(1002).Pedido.Estados);
        }

        [Fact]
        public void RefusedApplicationSavesNothingAndUnknownIsEmpty()
        {
            var repository = new AssocieRepository();

            // An application with no vehicles is refused. Get is then expected to return a null
            // Pedido and empty lists, not null lists.
            Assert.NotEqual("OK", repository.Post(Application(1003, "Nacional")));

            var associe = repository.Get(1003);
            Assert.Null(associe.Pedido);
            Assert.Empty(associe.Responsaveis);
            Assert.Empty(associe.Veiculos);

            var longPhone = Application(1004, "Nacional", "Lua");
            // This phone is too long for its column. The refusal is expected to leave no partial
            // rows, not even the responsible persons, so protocol 1004 can be posted again
            // afterwards.
            longPhone.Responsaveis[1].Telefone = "(11) 3333-4444 / (11) 99999-8888 ramal 12";
            Assert.NotEqual("OK", repository.Post(longPhone));
            Assert.Null(repository.Get(1004).Pedido);
            Assert.Empty(repository.Get(1004).Responsaveis);
            Assert.Equal("OK", repository.Post(Application(1004, "Nacional", "Lua")));
        }

        [Fact]
        public void PanelListsAndChangesStatus()
        {
            new AssocieRepository().Post(Application(1001, "Nacional", "Sol"));
            new AssocieRepository().Post(Application(1002, "Nacional", "Lua"));
            var panel = new AssociePainelRepository();

            // With no filter every application is listed, expected in the order 1002, 1001. A
            // status change also stores its Observacoes.
            Assert.Equal(new long[] { 1002, 1001 }, panel.Get(null).Select(p => p.Protocolo));
            Assert.Equal("OK", panel.Post(new AlteraStatus { Protocolo = 1001, IdAssocieStatus = 2, Observacoes = "Documentos recebidos" }));

            Assert.Equal("Em análise", panel.Get(2).Single().AssocieStatus);
            Assert.Equal(1002, panel.Get(1).Single().Protocolo);
            Assert.Equal("Documentos recebidos", Db.Sql<string>("SELECT [observacoes] FROM [dbo].[Associe] WHERE [protocolo] = 1001"));
        }

        [Fact]
        public void ApprovingNewMemberRegistersItsWebsite()
        {
            Db.MySql("DELETE FROM filiado_web; DELETE FROM website");
            Db.Sql("INSERT INTO [dbo].[website] ([website]) VALUES ('http://www.outro.com'), ('https://sol.com.br/')");
            new AssocieRepository().Post(Application(1001, "Nacional", "Sol"));

            Assert.Equal("OK", new AssociePainelRepository().Post(new AlteraStatus { Protocolo = 1001, IdAssocieStatus = 3 }));

            Assert.Equal(3, new AssociePainelRepository().Get(3).Single().IdAssocieStatus);
            var editor = Db.MySql<int>("SELECT cod_editor FROM filiado_web WHERE razao_social = 'Editora Sol'");
            var site = Db.Sql<int>("SELECT [idWebsite] FROM [dbo].[website] WHERE [website] = 'https://sol.com.br/'");
            Assert.Equal(site, Db.MySql<int>("SELECT cod_filiado FROM website WHERE cod_editor = @editor AND website = 'https://www.sol.com.br' AND flag_status = 'Y'", new { editor }));
        }

        [Fact]
        public void ApprovingWithDivergentWebsiteKeepsTheStatus()
        {
            Db.MySql("DELETE FROM filiado_web");
            Db.Sql("INSERT INTO [dbo].[website] ([website]) VALUES ('http://www.outro.com')");
            new AssocieRepository().Post(Application(1001, "Nacional", "Sol"));

            var message = new AssociePainelRepository().Post(new AlteraStatus { Protocolo = 1001, IdAssocieStatus = 3 });

            // With only a non-matching site listed, approval returns this message. The status
            // stays at 1 and no filiado_web row is written.
            Assert.Equal("Não foi possível atualizar o status, pois existem dados divergentes no campo do website da empresa", message);
            Assert.Equal(1, new AssociePainelRepository().Get(null).Single().IdAssocieStatus);
            Assert.Equal(0, Db.MySql<int>("SELECT COUNT(*) FROM filiado_web"));
        }

        [Fact]
        public void StatusesAreListedAndFilteredById()
        {
            var repository = new AssocieStatusRepository();

            // Without an id, statuses come back ordered by description: Aprovado, Em análise,
            // Novo.
            Assert.Equal(new[] { "Aprovado", "Em análise", "Novo" }, repository.Get(null).Select(s => s.DescAssocieStatus));
            Assert.Equal("Aprovado", repository.Get(3).Single().DescAssocieStatus);
        }

        [Fact]
        public void FeeFiguresUseTheValuesInForce()
        {
            // The unit value in force is 2, and the 2020 value of 1.5 has expired. Row 7's current
            // range gives 3 and 4, matching ManHour 6 and ManHourSpecial 8, and its metric 10
            // gives 20. Lua 5 gives 10. Sol has current rows 10 and 25 and is expected at 50,
            // which is 25 × 2. Contribution 6 gives 12. Expired rows and rows for id 8 are
            // ignored, and id 9, with no rows, yields a ManHour of 0.
            Db.MySql(@"DELETE FROM revenue_ubc; DELETE FROM revenue_faixa_metrica; DELETE FROM revenue_faixa_veiculo; DELETE FROM revenue_contribuicao; DELETE FROM tipo_contribuicao;
                INSERT INTO revenue_ubc VALUES (1.5, '2020-01-01', '2020-12-31'), (2, '2021-01-01', NULL);
                INSERT INTO revenue_faixa_metrica VALUES (7, 'Até 10 mil', 10, 3, 4, '2021-01-01', NULL), (7, 'Antiga', 99, 9, 9, '2020-01-01', '2020-12-31'), (8, 'Outra', 5, 1, 1, '2021-01-01', NULL);
                INSERT INTO revenue_faixa_veiculo VALUES (7, 'Sol', 10, '2021-01-01', NULL), (7, 'Sol', 25, '2021-01-01', NULL), (7, 'Lua', 5, '2021-01-01', NULL), (7, 'Sol', 90, '2020-01-01', '2020-06-30');
                INSERT INTO tipo_contribuicao VALUES (1, 'Regional');
                INSERT INTO revenue_contribuicao VALUES (7, 1, 6, '2021-01-01', NULL), (8, 1, 50, '2021-01-01', NULL)");

            var valor = new AssocieValorRepository().Get(7);

            Assert.Equal(6f, valor.ManHour);
            Assert.Equal(8f, valor.ManHourSpecial);
            var metric = valor.CompanyRangeMetric.Single();
            Assert.Equal(("Até 10 mil", 20f), (metric.Metric, metric.Value));
            Assert.Equal(new[] { ("Lua", 10f), ("Sol", 50f) }, valor.CompanyRangeVehicle.Select(v => (v.Vehicle, v.Value)));
            Assert.Equal(new[] { (1, "Regional", 12f) }, valor.CompanyContribution.Select(c => (c.Contribution, c.Description, c.Value)));
            Assert.Equal(0f, new AssocieValorRepository().Get(9).ManHour);
        }
    }
}
