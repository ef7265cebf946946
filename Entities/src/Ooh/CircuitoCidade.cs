/*
 * Per-city screen and exhibition counts, planned against done, with a percentage. An instance is
 * built either empty or as a copy of another.
 */
namespace Entities.Ooh
{
    public class CircuitoCidade
    {
        public CircuitoCidade()
        {
        }

        /// <summary>
        /// Copies each property one by one, so later edits to the copy leave the source alone. A
        /// property added later must also be copied here, or copies lose it.
        /// </summary>
        public CircuitoCidade(CircuitoCidade circuitoCidade)
        {
            Id = circuitoCidade.Id;
            Uf = circuitoCidade.Uf;
            Cidade = circuitoCidade.Cidade;
            TelasPrevisto = circuitoCidade.TelasPrevisto;
            Previsto = circuitoCidade.Previsto;
            TelasRealizado = circuitoCidade.TelasRealizado;
            Realizado = circuitoCidade.Realizado;
            Percentual = circuitoCidade.Percentual;
        }

        public string Id { get; set; }
        public string Uf { get; set; }
        public string Cidade { get; set; }
        public int TelasPrevisto { get; set; }
        public int Previsto { get; set; }
        public int TelasRealizado { get; set; }
        public int Realizado { get; set; }
        public decimal Percentual { get; set; }
    }
}
