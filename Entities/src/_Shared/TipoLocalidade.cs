/*
 * Locality type id and description, filled by TipoLocalidadeRepository.
 */
namespace Entities._Shared
{
    public class TipoLocalidade
    {
        public int idTipoLocalidade { get; set; }
        public string descricaoTipoLocalidade { get; set; }
    }
}
