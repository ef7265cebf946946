/*
 * Returns the circulation discrimination rows that are valid in a given month, from two MySQL
 * queries. The first query reads publications directly, excluding type 11. The second maps each
 * type 11 publication to the active type 2 publication whose name matches the part before " -".
 * Both queries use the same month, vehicle and state conditions. Their results are concatenated,
 * print query first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Dapper;
using System.Data;
using Entities._Shared;
using Entities.Controladas;

namespace Repository.Controladas
{
    public class ListaVeiculosDiscriminacaoRepository
    {
        /// <summary>
        /// The filters are spliced into both SQL texts as strings. The results of both queries are
        /// returned in one list.
        /// </summary>
        public IEnumerable<ListaVeiculosDiscriminacao> Post(Filtros filtros)
        {
            using (IDbConnection cn = BaseRepository.ConnectionMySQL())
            {
                // Builds a six-character year-month string. Month 7 gives the year followed by
                // "07", and month 12 gives the year followed by "12". The zero padding matches the
                // padding the SQL applies to each row's start and end months, so the BETWEEN
                // comparison lines up.
                string periodo = filtros.periodo.mes < 10 ? filtros.periodo.ano + "0" + filtros.periodo.mes : filtros.periodo.ano + "" + filtros.periodo.mes;
                string condicaoVeiculos = "";
                // A null or empty list adds no vehicle filter. For example, ids 3 and 8 give "AND
                // P.codPublicacao IN (3,8)".
                if ((filtros.idsVeiculos != null) && (filtros.idsVeiculos.Count() > 0))
                {
                    condicaoVeiculos = "AND P.codPublicacao IN (" + string.Join(",", filtros.idsVeiculos.ToArray()) + ")";
                }

                string condicaoEstado = string.Empty;
                // A filter with no permission object throws here rather than running without the
                // state filter. "0,0,0" means no state restriction. Only digits, commas and spaces
                // may reach the IN list that is spliced into the SQL. Any other string drops the
                // state filter.
                if (filtros.permissao.estados != null && !filtros.permissao.estados.Equals("0,0,0")
                    && filtros.permissao.estados.All(c => char.IsDigit(c) || c == ',' || c == ' '))
                {
                    condicaoEstado = "AND P.codUfSede IN (" + filtros.permissao.estados + ")";
                }

                // Keeps rows whose padded start-to-end month range contains the chosen month.
                // Types 5 to 8 get the " - Extraordinária" suffix. Type 2 with circulation 11 is
                // labelled format 2 "Digital", and everything else is format 1 "Impresso". Type 11
                // is excluded here because the second query covers it.
                string sqlImpresso = @"SELECT SQL_CACHE
                            STR_TO_DATE(CONCAT(CR.ano, '-', CR.mes, '-', 1), '%Y-%c-%e') AS periodo,
                            STR_TO_DATE(CONCAT(CR.anoFinal, '-', CR.mesFinal, '-', 1), '%Y-%c-%e') AS periodoFinal,
                            P.codPublicacao AS idVeiculo, 
                            CASE 
                                WHEN P.codTipoPublicacao IN (5,6,7,8) THEN CONCAT(P.nomePublicacao,' - Extraordinária')
                                ELSE P.nomePublicacao
                            END AS veiculo,                            
                            IF(P.codTipoPublicacao = 2 AND P.codCirculacao = 11,2,1) AS idTipoFormato,
                            IF(P.codTipoPublicacao = 2 AND P.codCirculacao = 11,'Digital','Impresso') AS descricaoTipoFormato, 
                            CR.flagRamoEspecialidade AS idTipoDiscriminacao,
                            IF(CR.flagRamoEspecialidade = 1,'Discriminação de Ramos','Discriminação de Cargos e Especialidades') AS descricaoTipoDiscriminacao, 
                            CR.ordem AS ordem,
                            CR.discriminacao AS discriminacao,
                            CR.empresas AS empresas,                            
                            CR.exemplares AS exemplares
                    FROM 
                            circulacao_revista_discriminacao CR
                    INNER JOIN
                            publicacao P ON P.codPublicacao = CR.codPublicacao
                    WHERE
                            " + periodo + @" BETWEEN CONCAT(CR.ano,IF(CR.mes < 10,CONCAT(0,CR.mes),CR.mes)) AND CONCAT(CR.anoFinal,IF(CR.mesFinal < 10,CONCAT(0,CR.mesFinal),CR.mesFinal))
                            " + condicaoVeiculos + @"
                            AND P.codCirculacao IN (1,2,3,5,6,9,10,11)
                            AND P.codTipoPublicacao NOT IN (11)
                            " + condicaoEstado + @"
                    ORDER BY
                            idVeiculo, idTipoFormato, idTipoDiscriminacao, ordem;";

                // The derived table P pairs each type 11 publication PD with an active type 2
                // publication. The pair is made by comparing the trimmed name to PD's name cut at
                // the first " -". For example, "Revista X - Digital" becomes "Revista X". Rows are
                // joined on the digital code, but idVeiculo, codUfSede and the vehicle filter use
                // the paired publication's code. All rows are tagged format 2.
                string sqlDigital = @"SELECT SQL_CACHE
                            STR_TO_DATE(CONCAT(CR.ano, '-', CR.mes, '-', 1), '%Y-%c-%e') AS periodo,
                            STR_TO_DATE(CONCAT(CR.anoFinal, '-', CR.mesFinal, '-', 1), '%Y-%c-%e') AS periodoFinal,
                            P.codPublicacao AS idVeiculo, 
                            CASE 
                                WHEN P.codTipoPublicacao IN (5,6,7,8) THEN CONCAT(P.nomePublicacao,' - Extraordinária')
                                ELSE P.nomePublicacao
                            END AS veiculo,                            
                            2 AS idTipoFormato,
                            'Digital' AS descricaoTipoFormato, 
                            CR.flagRamoEspecialidade AS idTipoDiscriminacao,
                            IF(CR.flagRamoEspecialidade = 1,'Discriminação de Ramos','Discriminação de Cargos e Especialidades') AS descricaoTipoDiscriminacao, 
                            CR.ordem AS ordem,
                            CR.discriminacao AS discriminacao,
                            CR.empresas AS empresas,                            
                            CR.exemplares AS exemplares
                    FROM 
                            circulacao_revista_discriminacao CR
                    INNER JOIN
                            (
                              SELECT 
                                  PD.codPublicacao AS codPublicacaoDigital,
                                  P.codPublicacao, 
                                  TRIM(SUBSTRING(PD.nomePublicacao,1,INSTR(PD.nomePublicacao, ' -'))) AS nomePublicacao,
                                  (SELECT 
                                      codTipoPublicacao
                                  FROM 
                                      publicacao 
                                  WHERE 
                                      TRIM(nomePublicacao) = TRIM(SUBSTRING(PD.nomePublicacao,1,INSTR(PD.nomePublicacao, ' -')))     
                                  LIMIT 1
                                  ) AS codTipoPublicacao,
                                  P.codTipoPublicacao AS codTipoPublicacaoDigital, 
                                  P.codUfSede,
                                  P.codCidadeSede
                              FROM 
                                  publicacao PD
                              INNER JOIN
                                  publicacao P ON TRIM(P.nomePublicacao) = TRIM(SUBSTRING(PD.nomePublicacao,1,INSTR(PD.nomePublicacao, ' -')))
                                  AND P.codCirculacao IN (1,2,3,5,6,9,10,11)
                                  AND P.codTipoPublicacao = 2
                              WHERE
                                  PD.codTipoPublicacao = 11
                                  AND PD.codCirculacao IN (1,2,3,5,6,9,10,11)
                                  AND P.codCirculacao IN (1,2,3,5,6,9,10,11)
                                  AND P.status = 'A'
                              ) P ON P.codPublicacaoDigital = CR.codPublicacao                                      
                    WHERE
                            " + periodo + @" BETWEEN CONCAT(CR.ano,IF(CR.mes < 10,CONCAT(0,CR.mes),CR.mes)) AND CONCAT(CR.anoFinal,IF(CR.mesFinal < 10,CONCAT(0,CR.mesFinal),CR.mesFinal))
                            " + condicaoVeiculos + @"
                            " + condicaoEstado + @"
                    ORDER BY
                            idVeiculo, idTipoFormato, idTipoDiscriminacao, ordem;";

                // Print rows come first and digital rows second. Each block keeps its own ORDER
                // BY, and the combined list is not re-sorted.
                List<ListaVeiculosDiscriminacao> lista = new List<ListaVeiculosDiscriminacao>();
                lista.AddRange(cn.Query<ListaVeiculosDiscriminacao>(sqlImpresso));
                lista.AddRange(cn.Query<ListaVeiculosDiscriminacao>(sqlDigital));
                return lista;
            }
        }
    }
}
