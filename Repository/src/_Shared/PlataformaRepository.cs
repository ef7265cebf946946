/*
 * Returns a fixed list of ten platforms, each pairing a short string key such as "jornal" with its
 * label. Nothing is read from a database. A new list is built on every call, so a caller that
 * changes it does not affect later calls.
 */
using Dapper;
using System.Collections.Generic;
using System.Data.SqlClient;
using Repository.Base;
using Entities._Shared;

namespace Repository._Shared
{
    public class PlataformaRepository
    {
        public IEnumerable<Plataforma> Get()
        {
            // Callers receive the entries in the order written here, since no sorting is applied.
            return new List<Plataforma>(){
                 new Plataforma() { idPlataforma = "jornal", descricaoPlataforma = "Jornais" },
                 new Plataforma() { idPlataforma = "jornalSuplemento", descricaoPlataforma = "Jornais - Suplementos" },
                 new Plataforma() { idPlataforma = "revistaSemanal", descricaoPlataforma = "Revistas - Semanais" },
                 new Plataforma() { idPlataforma = "revistaMensal", descricaoPlataforma = "Revistas - Quinzenais/Mensais" },
                 new Plataforma() { idPlataforma = "revistaDemais", descricaoPlataforma = "Revistas - Demais Periodicidades" },
                 new Plataforma() { idPlataforma = "controlada", descricaoPlataforma = "Controladas" },
                 new Plataforma() { idPlataforma = "gratuito", descricaoPlataforma = "Gratuitos" },
                 new Plataforma() { idPlataforma = "desktop", descricaoPlataforma = "Desktops" },
                 new Plataforma() { idPlataforma = "smartphone", descricaoPlataforma = "Smartphones" },
                 new Plataforma() { idPlataforma = "tablet", descricaoPlataforma = "Tablets" }
            };
        }
    }
}
