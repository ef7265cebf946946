/*
 * Done count for each time of day against the day's highest planned count. HoraFormatada renders
 * Hora as hours and minutes, so 14 hours 30 minutes gives 14:30.
 */
using System;

namespace Entities.Ooh
{
    public class CircuitoDayParts
    {
        public TimeSpan Hora { get; set; }
        public int Realizado { get; set; }
        public int MaxPrevistoNoDia { get; set; }
        public decimal PercentualMaxPrevistoNoDia { get; set; }
        public string HoraFormatada => Hora.ToString(@"hh\:mm");
    }
}
