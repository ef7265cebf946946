/*
 * Tests shared repositories and services across both databases: profiles and their areas in SQL
 * Server, profile names, affiliates, segments and lookup lists in MySQL, and the PropIsNull text
 * helper. Each data test clears and reseeds its tables before calling the code, and tests run one
 * at a time because the assembly disables parallelization. The profile test is a sequence in which
 * each step relies on the state the previous step left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities._Shared;
using Repository._Shared;
using Services._Shared;

namespace Tests
{
    public class SharedTests
    {
        [Fact]
        public async Task ProfilesAndTheirAreasAreManaged()
        {
            // Systems 1 and 2 give the names shown for a profile; the MySQL profile names are
            // inserted out of key order.
            Db.Sql("DELETE FROM [dbo].[profile]; DELETE FROM [dbo].[system]; DELETE FROM [dbo].[profile_area]; INSERT INTO [dbo].[system] VALUES (1, 'Portal'), (2, 'Painel')");
            Db.MySql("DELETE FROM perfil; INSERT INTO perfil VALUES (2, 'Web'), (1, 'Consumo')");
            var repository = new ProfileRepository();

            Assert.True(await repository.Create(new Profile { idSystem = 1, description = "Editor" }));
            Assert.True(await repository.Create(new Profile { idSystem = 2, description = "Auditor" }));
            // A profile exists only when both system and description match; the same description
            // under system 2 does not count.
            Assert.True(await repository.ProfileExists(new Profile { idSystem = 1, description = "Editor" }));
            Assert.False(await repository.ProfileExists(new Profile { idSystem = 2, description = "Editor" }));

            var all = (await repository.GetAll()).ToList();
            // GetAll sorts by description and carries the system name from the joined table.
            Assert.Equal(new[] { "Auditor", "Editor" }, all.Select(p => p.description));
            Assert.Equal("Portal", all[1].system);
            // Only the Editor profile belongs to system 1, so Single holds; its IdProfile is
            // reused by the area and delete steps below.
            var editor = (await repository.GetBySystem(1)).Single();

            editor.description = "Revisor";
            Assert.True(await repository.Update(editor));
            Assert.Equal("Revisor", (await repository.GetBySystem(1)).Single().description);

            // An area links a profile through idParent to a menu topic.
            var area = new ProfilesArea { idParent = editor.IdProfile, IdMenuTopic = 4 };
            Assert.False(await repository.ProfileAreaExists(area));
            Assert.True(await repository.CreateProfileArea(area));
            Assert.True(await repository.ProfileAreaExists(area));
            // Deletion is by profile id and topic, not by the area object.
            Assert.True(await repository.DeleteProfileArea(editor.IdProfile, 4));
            Assert.False(await repository.ProfileAreaExists(area));

            Assert.True(await repository.Delete(editor.IdProfile));
            Assert.Empty(await repository.GetBySystem(1));

            // Profile names are returned sorted by key, whatever their insert order.
            Assert.Equal(new[] { new KeyValuePair<int, string>(1, "Consumo"), new KeyValuePair<int, string>(2, "Web") }, await repository.ObterPerfis());
        }

        [Fact]
        public async Task AffiliatesAreListedByKind()
        {
            // Inactive rows sit among active ones, and editor 48 only has an inactive site.
            Db.MySql(@"DELETE FROM filiado_consumo; DELETE FROM filiado_web; DELETE FROM website; DELETE FROM filiado_impresso;
                INSERT INTO filiado_consumo (codFiliado, nomeFiliado, status) VALUES (1, 'Bravo', 'A'), (2, 'Alfa', 'A'), (3, 'Inativa', 'I');
                INSERT INTO filiado_web VALUES (47, 'Portal'), (48, 'Sem site');
                INSERT INTO website (cod_filiado, cod_editor, flag_status) VALUES (100, 47, 'Y'), (101, 47, 'Y'), (102, 48, 'N');
                INSERT INTO filiado_impresso VALUES (5, 'Jornal', 'A'), (6, 'Antigo', 'I')");
            var repository = new AffiliateRepository();

            // Kind 1 lists active consumer affiliates sorted by name, so Alfa comes first.
            Assert.Equal(new[] { 2, 1 }, (await repository.GetAffiliates(1)).Select(a => a.Key));
            // Kind 2 lists editors with at least one active site, once each, though editor 47 has
            // two.
            Assert.Equal(new[] { new KeyValuePair<int, string>(47, "Portal") }, await repository.GetAffiliates(2));
            Assert.Equal(new[] { new KeyValuePair<int, string>(5, "Jornal") }, await repository.GetAffiliates(3));
            // Kind 4 gives the same list as kind 2.
            Assert.Equal(new[] { new KeyValuePair<int, string>(47, "Portal") }, await repository.GetAffiliates(4));
        }

        [Fact]
        public async Task AffiliatesOfAnAdvertiserAreItsActiveAgencies()
        {
            Db.MySql("DELETE FROM filiado_consumo; INSERT INTO filiado_consumo (codFiliado, nomeFiliado, status) VALUES (1, 'Bravo', 'A'), (2, 'Alfa', 'A'), (3, 'Inativa', 'I')");
            // Advertiser 9 is linked to an active and an inactive affiliate.
            Db.Sql("DELETE FROM [dbo].[AnuncianteConta]; INSERT INTO [dbo].[AnuncianteConta] VALUES (9, 1), (9, 3), (8, 2)");
            var repository = new AffiliateRepository();

            // Only the active agency of advertiser 9 is returned; an advertiser with no links
            // gives an empty list.
            Assert.Equal(new[] { new KeyValuePair<int, string>(1, "Bravo") }, await repository.GetAffiliates(1, 9));
            Assert.Empty(await repository.GetAffiliates(1, 7));
        }

        [Fact]
        public void SharedListsAndSegments()
        {
            Db.MySql(@"DELETE FROM tb_categoria_publica; DELETE FROM tb_subcategoria_publica;
                INSERT INTO tb_categoria_publica VALUES (1, 'Negócios'), (2, 'Esportes');
                INSERT INTO tb_subcategoria_publica VALUES (10, 1, 'Varejo'), (11, 2, 'Futebol'), (12, 1, 'Agro')");

            // Platforms and edition types need no seeded rows.
            Assert.Equal(10, new PlataformaRepository().Get().Count());
            Assert.Equal("3,4,7,8", new TipoEdicaoRepository().Get().Single(t => t.descricaoTipoEdicao == "Suplemento").idsTipoEdicao);
            var segmentos = new SegmentoRepository().Get().ToList();
            // Sorted by segment name and then subsegment name, so the sports entry comes first.
            Assert.Equal(new[] { "Futebol", "Agro", "Varejo" }, segmentos.Select(s => s.DescricaoSubsegmento));
            Assert.Equal("Negócios", segmentos.Single(s => s.IdSubsegmento == 12).DescricaoSegmento);
        }

        [Fact]
        public void PropIsNullQuotesTextAndMapsBooleans()
        {
            // Null and false both become the text NULL, true becomes 1.
            Assert.Equal("NULL", Shared.PropIsNull<string>(null));
            Assert.Equal("NULL", Shared.PropIsNull(false));
            Assert.Equal("1", Shared.PropIsNull(true));
            // An apostrophe inside the text becomes a space and the result is wrapped in single
            // quotes.
            Assert.Equal("'D Ávila'", Shared.PropIsNull("D'Ávila"));
            // Non-text values are also written as quoted text.
            Assert.Equal("'12'", Shared.PropIsNull(12));
        }

        [Fact]
        public void LookupServicesReadTheirLists()
        {
            Db.MySql(@"DELETE FROM filiado_consumo; DELETE FROM geo_uf_cods; DELETE FROM tipo_localidade; DELETE FROM publicacao; DELETE FROM gra_dados_gratuito_planner;
                INSERT INTO filiado_consumo (codFiliado, nomeFiliado, status) VALUES (1, 'Bravo', 'A'), (2, 'Alfa', 'A'), (3, 'Inativa', 'I');
                INSERT INTO geo_uf_cods VALUES (35, 'São Paulo'), (33, 'Rio de Janeiro');
                INSERT INTO tipo_localidade VALUES (2, 'Rodoviária'), (1, 'Aeroporto');
                INSERT INTO publicacao (codPublicacao, nomePublicacao) VALUES (45, 'Revista'), (46, 'Sem auditoria');
                INSERT INTO gra_dados_gratuito_planner (idPublicacao, ano, mes, auditado) VALUES (45, 2016, 3, 'S'), (45, 2016, 4, 'S'), (46, 2016, 3, NULL)");

            // Inactive agencies are left out and the rest sorted by name.
            Assert.Equal(new[] { "Alfa", "Bravo" }, new AgenciasServices().Get().Select(a => a.descricaoAgencia));
            // Unlike EstadoRepository.Get, this list is sorted by code.
            Assert.Equal(new[] { 33, 35 }, new EstadoServices().Get().Select(e => e.idEstado));
            Assert.Equal("São Paulo", new EstadoServices().Get(35).descricaoEstado);
            // Formats need no seeded rows, print first.
            Assert.Equal(new[] { "Impresso", "Digital" }, new TipoFormatoServices().Get().Select(t => t.descricaoTipoFormato));
            Assert.Equal(new[] { 1, 2 }, new TipoLocalidadeServices().Get().Select(t => t.idTipoLocalidade));
            // A publication with audited rows appears once though it has two audited months; the
            // one with only a NULL flag is left out.
            Assert.Equal(45, new VeiculosAuditadosServices().Get().Single().idVeiculosAuditados);
        }
    }
}
