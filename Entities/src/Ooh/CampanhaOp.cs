/*
 * Links a campaign id to a CodigoOp text and an int Tempo.
 */
namespace Entities.Ooh
{
    public class CampanhaOp
    {
        public int IdCampanha { get; set; }
        public string CodigoOp { get; set; }
        public int Tempo { get; set; }
    }
}
