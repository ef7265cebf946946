/*
 * Runs three awaited steps in order, printing one console line for each item returned. First
 * AccountRepository.Create and then FetchUsers(10, 1), next ProfileRepository.Create and then
 * GetAll, and last TipoFormatoServices.Get.
 */
using System;
using System.Threading.Tasks;
using Entities._Shared;
using Repository.Account;
using Repository._Shared;
using Services._Shared;

namespace Example
{
    public static class Program
    {
        public static async Task Main()
        {
            var accounts = new AccountRepository();
            // IdCompany 10 matches the first argument that FetchUsers receives below.
            await accounts.Create(new User { Email = "ana@example.com", Username = "Ana", IdProfile = 1, IdCompany = 10 });
            foreach (var user in await accounts.FetchUsers(10, 1))
                Console.WriteLine($"User (MySQL): {user.Username} <{user.Email}>");

            var profiles = new ProfileRepository();
            await profiles.Create(new Profile { idSystem = 1, description = "Editor" });
            foreach (var profile in await profiles.GetAll())
                Console.WriteLine($"Profile (SQL Server): {profile.IdProfile} {profile.description}");

            foreach (var formato in new TipoFormatoServices().Get())
                Console.WriteLine($"Format (service): {formato.idTipoFormato} {formato.descricaoTipoFormato}");
        }
    }
}
