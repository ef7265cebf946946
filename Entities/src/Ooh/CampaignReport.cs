/*
 * One dated campaign line with counts of points, screens and exhibitions, plus a Css text.
 */
using System;

namespace Entities.Ooh
{
    public class CampaignReport
    {
        public DateTime DataCampanha { get; set; }
        public int QtdePontos { get; set; }
        public int QtdeTelas { get; set; }
        public int QtdeExibicoes { get; set; }
        public string Css { get; set; }
    }
}
