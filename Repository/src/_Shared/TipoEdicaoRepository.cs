/*
 * Returns two fixed edition types, each holding its ids as one comma-separated string such as
 * "1,2,5,6". The list is rebuilt on every call without touching a database.
 */
using Dapper;
using System.Collections.Generic;
using Entities;
using System.Data.SqlClient;
using Repository.Base;
using Entities._Shared;

namespace Repository._Shared
{
    public class TipoEdicaoRepository
    {
        public IEnumerable<TipoEdicao> Get()
        {
            return new List<TipoEdicao>(){
                new TipoEdicao() { idsTipoEdicao = "1,2,5,6", descricaoTipoEdicao = "Principal" },
                new TipoEdicao() { idsTipoEdicao = "3,4,7,8", descricaoTipoEdicao = "Suplemento" }
            };
        }
    }
}
