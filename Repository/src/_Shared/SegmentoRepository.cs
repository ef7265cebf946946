/*
 * Reads every public subcategory together with its parent category from MySQL, giving one Segmento
 * per subcategory with the category fields repeated. Rows are sorted by category and then by
 * subcategory description.
 */
using Entities._Shared;
using Dapper;
using System.Data;
using System.Collections.Generic;

namespace Repository._Shared
{
    public class SegmentoRepository
    {
        public IEnumerable<Segmento> Get()
        {
            using (IDbConnection connection = Base.BaseRepository.ConnectionMySQL())
            {
                // nameof ties each column alias to the Segmento property Dapper fills, so renaming
                // a property renames the alias too, and the ORDER BY uses the same aliases.
                var query = $@" SELECT
                          SP.id_categoria AS {nameof(Segmento.IdSegmento)}
                         ,CP.ds_categoria AS {nameof(Segmento.DescricaoSegmento)}
                         ,SP.Id AS {nameof(Segmento.IdSubsegmento)}
                         ,SP.ds_subcategoria AS {nameof(Segmento.DescricaoSubsegmento)}
                    FROM
                          tb_subcategoria_publica SP
                    INNER JOIN
                          tb_categoria_publica CP ON CP.Id = SP.id_categoria     
                    ORDER BY
                          {nameof(Segmento.DescricaoSegmento)}
                         ,{nameof(Segmento.DescricaoSubsegmento)};";

                return connection.Query<Segmento>(query);
            }
        }
    }
}
