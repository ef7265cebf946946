/*
 * Id and name of one audited publication, as VeiculosAuditadosRepository reads it.
 */
namespace Entities._Shared
{
    public class VeiculosAuditados
    {
        public int idVeiculosAuditados { get; set; }
        public string descricaoVeiculosAuditados { get; set; }
    }
}
