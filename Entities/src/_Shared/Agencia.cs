/*
 * Agency id and name, which AgenciasRepository fills from filiado_consumo rows.
 */
namespace Entities._Shared
{
    public class Agencia
    {
        public int idAgencia { get; set; }
        public string descricaoAgencia { get; set; }
    }
}
