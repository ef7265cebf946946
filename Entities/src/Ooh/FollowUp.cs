/*
 * One campaign follow-up row. It holds the campaign id, two vehicle id and name pairs (plain and
 * PI), the title, advertiser, brand, agency, profile type, affiliate code, last update, status,
 * and the count of OP codes.
 */
using System;

namespace Entities.Ooh
{
    public class FollowUp
    {
        public int IdCampanha { get; set; }
        public int IdVeiculo { get; set; }
        public string Veiculo { get; set; }
        public int IdVeiculoPI { get; set; }
        public string VeiculoPI { get; set; }
        public string Titulo { get; set; }
        public int IdAnunciante { get; set; }
        public string Anunciante { get; set; }
        public string Marca { get; set; }
        public string Agencia { get; set; }
        public int TipoPerfil { get; set; }
        public int CodigoFiliado { get; set; }
        /// <summary>
        /// This is the only nullable field, so a campaign with no update time keeps null here.
        /// </summary>
        public DateTime? UltimaAtualizacao { get; set; }
        public int IdStatusCampanha { get; set; }
        public string StatusCampanha { get; set; }
        public int QtdCodigosOp { get; set; }
    }
}
