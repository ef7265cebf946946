/*
 * Exercises AccountRepository and UserRepository against two databases. Db.MySql seeds and checks
 * the users, company and profile tables, and Db.Sql does the same for the [dbo] menu and
 * permission tables. xUnit builds a new instance for each test, so the constructor resets the user
 * tables every time. Tests that touch other tables clear and seed those tables themselves. Each
 * test then checks the repositories' results against rows it inserted directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Entities._Shared;
using Repository.Account;
using Repository._Shared;

namespace Tests
{
    public class AccountTests
    {
        private readonly AccountRepository repository = new AccountRepository();

        public AccountTests()
        {
            // Profile 1 is reinserted for each test so that FetchUser can report its name,
            // "Consumo", for users created with IdProfile 1.
            Db.MySql("DELETE FROM users; DELETE FROM users_filiados; DELETE FROM perfil; INSERT INTO perfil VALUES (1, 'Consumo')");
        }

        [Fact]
        public async Task ResetKeyValidatesUntilCleared()
        {
            Db.MySql("INSERT INTO users (login, nome, tipo_perfil) VALUES ('ana@x.com', 'Ana', 1)");
            var key = Guid.NewGuid();

            // Before SaveToken nothing is stored for this login, so even a well-formed key must be
            // refused.
            Assert.False(await repository.IsValid("ana@x.com", key.ToString()));
            await repository.SaveToken("ana@x.com", key);
            Assert.True(await repository.IsValid("ana@x.com", key.ToString()));
            // A key is bound to its login: the same key under another email is expected to fail.
            Assert.False(await repository.IsValid("outro@x.com", key.ToString()));

            await repository.UpdatePassword(new Login { email = "ana@x.com", password = "nova" });
            await repository.ClearKey("ana@x.com");

            // After UpdatePassword the senha column is expected to hold exactly "nova". After
            // ClearKey the saved key must no longer validate.
            Assert.Equal("nova", Db.MySql<string>("SELECT senha FROM users WHERE login = 'ana@x.com'"));
            Assert.False(await repository.IsValid("ana@x.com", key.ToString()));
        }

        [Fact]
        public async Task CompanyUserIsCreatedFetchedAndDeleted()
        {
            Assert.True(await repository.Create(new User { Email = "bia@x.com", Username = "Bia", IdProfile = 1, IdCompany = 10 }));

            var user = await repository.FetchUser("bia@x.com");
            Assert.Equal(10, user.IdCompany);
            Assert.Equal("Consumo", user.Profile);
            Assert.Equal("Bia", (await repository.FetchUser(user.IdUsername)).Username);
            // FetchUsers filters by company: company 10 returns Bia and company 11 returns
            // nothing.
            Assert.Equal("bia@x.com", (await repository.FetchUsers(10, 1)).Single().Email);
            Assert.Empty(await repository.FetchUsers(11, 1));
            Assert.True(await repository.UserExists("bia@x.com"));

            await repository.Delete(user.IdUsername);

            Assert.False(await repository.UserExists("bia@x.com"));
            // Delete is expected to remove the users_filiados link as well as the users row.
            Assert.Equal(0L, Db.MySql<long>("SELECT COUNT(*) FROM users_filiados"));
        }

        [Fact]
        public async Task UserWithoutCompanyLinkIsNotFetched()
        {
            // This user is inserted with no users_filiados row. UserExists still finds it, but
            // FetchUser by id is expected to return null, so that lookup depends on the company
            // link.
            Db.MySql("INSERT INTO users (Id, login, nome, tipo_perfil) VALUES (7, 'sem@x.com', 'Sem', 1)");

            Assert.True(await repository.UserExists("sem@x.com"));
            Assert.Null(await repository.FetchUser(7));
        }

        [Fact]
        public async Task MenuProfilesAndAdvertiserLinksAreManaged()
        {
            // user_profile pairs a user with a profile. Once user 5 also holds 20,
            // FetchAllResponsavelMenu is expected to return users 5 and 6.
            // DeleteResponsavelMenu(5, 20) removes only that pair, leaving user 5's row for 3, and
            // DeleteUserMenu then removes it.
            Db.Sql("DELETE FROM [dbo].[user_profile]; DELETE FROM [dbo].[AnuncianteResponsavel]; INSERT INTO [dbo].[user_profile] VALUES (5, 3), (6, 20); INSERT INTO [dbo].[AnuncianteResponsavel] VALUES (1, 10, 5, 0)");

            Assert.True(await repository.InsertResponsavelMenu(5, 20));
            Assert.Equal(new[] { 5, 6 }, (await repository.FetchAllResponsavelMenu()).OrderBy(i => i));

            Assert.True(await repository.DeleteResponsavelMenu(5, 20));
            Assert.Equal(new[] { 6 }, await repository.FetchAllResponsavelMenu());
            Assert.Equal(1, Db.Sql<int>("SELECT COUNT(*) FROM [dbo].[user_profile] WHERE [idUser] = 5"));

            Assert.True(await repository.DeleteUserMenu(5));
            Assert.Equal(0, Db.Sql<int>("SELECT COUNT(*) FROM [dbo].[user_profile] WHERE [idUser] = 5"));

            Assert.True(await repository.DeleteAnuncianteResponsavel(5));
            Assert.Equal(0, Db.Sql<int>("SELECT COUNT(*) FROM [dbo].[AnuncianteResponsavel]"));
        }

        [Fact]
        public async Task SignInReadsTrialFlagCompanyAndPermissions()
        {
            // Company 10 points to perfil_consumo 2 ("Varejo") and tipo_contribuicao 1
            // ("Regional"). Its last three columns, 35, 33 and 0, are expected back joined as
            // "35,33,0".
            Db.MySql(@"DELETE FROM filiado_consumo; DELETE FROM tipo_contribuicao; DELETE FROM perfil_consumo;
                INSERT INTO filiado_consumo VALUES (10, 'Loja', 'A', 2, 1, 35, 33, 0);
                INSERT INTO tipo_contribuicao VALUES (1, 'Regional'); INSERT INTO perfil_consumo VALUES (2, 'Varejo')");
            Db.Sql(@"DELETE FROM [dbo].[user_profile]; DELETE FROM [dbo].[profile_area]; DELETE FROM [dbo].[area];
                INSERT INTO [dbo].[area] VALUES (1, '/dashboard'), (2, '/relatorios'), (3, '/admin');
                INSERT INTO [dbo].[profile_area] VALUES (8, 1), (8, 2), (9, 3);
                INSERT INTO [dbo].[user_profile] VALUES (70, 8)");
            await repository.Create(new User { Email = "caio@x.com", Username = "Caio", IdProfile = 1, IdCompany = 10, isTrial = true });
            // Create takes no password, so one is set directly. After the constructor's reset,
            // Caio is the only user this update touches.
            Db.MySql("UPDATE users SET senha = 'segredo'");
            var userRepository = new UserRepository();

            Assert.Null(await userRepository.Login(new Login { email = "caio@x.com", password = "errada" }));
            var user = await userRepository.Login(new Login { email = "caio@x.com", password = "segredo" });
            Assert.True(user.isTrial);

            user = await userRepository.FetchCompany(user);
            Assert.Equal("Loja", user.Company);
            Assert.Equal("Varejo", user.ProfileAccess);
            Assert.Equal("Regional", user.Access);
            Assert.Equal("35,33,0", user.CompanyPermissions);

            await userRepository.InsertLastAccess(user);
            Assert.NotNull((await repository.FetchUsers(10, 1)).Single().LastAccess);

            // User 70 has profile 8, which maps to areas 1 and 2, giving "/dashboard,/relatorios".
            // User 71 has no rows and is expected to get null, not an empty string.
            Assert.Equal("/dashboard,/relatorios", await userRepository.FetchPermissions(70));
            Assert.Null(await userRepository.FetchPermissions(71));
        }

        [Fact]
        public async Task CompanyIsReadFromTheTableOfTheProfile()
        {
            Db.MySql(@"DELETE FROM filiado_web; DELETE FROM filiado_impresso; DELETE FROM filiado_consumo; DELETE FROM tipo_contribuicao; DELETE FROM perfil_consumo;
                INSERT INTO filiado_web VALUES (20, 'Portal'); INSERT INTO filiado_impresso VALUES (30, 'Jornal', 'A');
                INSERT INTO filiado_consumo VALUES (10, 'Loja', 'A', 2, 3, 35, 0, 0);
                INSERT INTO tipo_contribuicao VALUES (3, 'Nacional'); INSERT INTO perfil_consumo VALUES (2, 'Varejo')");
            var userRepository = new UserRepository();

            // The profile picks the company table. Profiles 2 and 4 are expected to read
            // filiado_web and profile 3 to read filiado_impresso. Profile 5 reads none, and an
            // unknown id gives a null Company.
            Assert.Equal("Portal", (await userRepository.FetchCompany(new User { IdProfile = 2, IdCompany = 20 })).Company);
            Assert.Equal("Portal", (await userRepository.FetchCompany(new User { IdProfile = 4, IdCompany = 20 })).Company);
            Assert.Equal("Jornal", (await userRepository.FetchCompany(new User { IdProfile = 3, IdCompany = 30 })).Company);
            Assert.Null((await userRepository.FetchCompany(new User { IdProfile = 3, IdCompany = 31 })).Company);
            Assert.Null((await userRepository.FetchCompany(new User { IdProfile = 5, IdCompany = 30 })).Company);

            // Profile 1 reads filiado_consumo, whose fifth column gives IdAccess 3. The preset
            // Permissions "35" is expected to come back null.
            var consumo = await userRepository.FetchCompany(new User { IdProfile = 1, IdCompany = 10, Permissions = "35" });
            Assert.Equal(3, consumo.IdAccess);
            Assert.Null(consumo.Permissions);
        }
    }
}
