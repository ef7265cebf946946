using System.Linq;
using Repository.Associe;

namespace Tests
{
    public class AssocieTests
    {
        [Fact]
        public void StatusesAreListedAndFilteredById()
        {
            Db.Sql("DELETE FROM [dbo].[AssocieStatus]; INSERT INTO [dbo].[AssocieStatus] VALUES (1, 'Novo'), (3, 'Aprovado')");
            var repository = new AssocieStatusRepository();

            Assert.Equal(new[] { "Aprovado", "Novo" }, repository.Get(null).Select(s => s.DescAssocieStatus));
            Assert.Equal(3, repository.Get(3).Single().IdAssocieStatus);
        }
    }
}
