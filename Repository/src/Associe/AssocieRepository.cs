/*
 * Loads and saves a membership application. An application is one header row (Pedido) plus lists
 * of responsible people and vehicles, all keyed by the same protocolo number. Get runs three
 * queries on one connection and puts the results into one Associe object. Post writes the header
 * first and then each person and each vehicle, all in one transaction. It reports the outcome as a
 * string instead of throwing.
 */
using Dapper;
using Entities.Associe;
using Repository._Shared;
using System;
using System.Linq;

namespace Repository.Associe {
    /// <summary>
    /// Both methods are synchronous and open their own connection.
    /// </summary>
    public class AssocieRepository {
        /// <summary>
        /// For an unknown protocolo it returns an Associe whose Pedido is null and whose two lists
        /// are empty. It does not return null.
        /// </summary>
        public Entities.Associe.Associe Get(Int64 id) {

            using (var connection = BaseRepository.ConnectionSQL("QUAVOMEX")) {
                // Created before any query, so the method always returns an object, even when
                // nothing is found.
                var associe = new Entities.Associe.Associe();
                var sql = $@" SELECT 
                         A.[protocolo]
                        ,A.[idAssocieStatus]
                        ,S.[associeStatus]
                        ,A.[dataHoraStatus]
                        ,A.[dataHoraSolicitacao]
                        ,A.[idFiliacao]
                        ,A.[filiacao]
                        ,A.[razaoSocial]
                        ,A.[cnpj]
                        ,A.[inscricaoEstadual]
                        ,A.[inscricaoMunicipal]
                        ,A.[websiteEmpresa]
                        ,A.[cep]
                        ,A.[endereco]
                        ,A.[nro]
                        ,A.[complemento]
                        ,A.[bairro]
                        ,A.[cidade]
                        ,A.[estado]
                        ,A.[associado]
                        ,A.[observacoes]
                        ,A.[estados]
                    FROM 
	                    [ivcbrasil].[dbo].[Associe] A
                    INNER JOIN
                        [ivcbrasil].[dbo].[AssocieStatus] S ON A.[idAssocieStatus] = S.[idAssocieStatus]
                    WHERE
                        A.[protocolo] = {id};";

                // The header query uses an inner join with AssocieStatus, so a header whose
                // idAssocieStatus has no status row also gives a null Pedido.
                associe.Pedido = connection.Query<Pedido>(sql).FirstOrDefault();

                // Rows are ordered by idAssocieResponsavel, so the list comes back in the order of
                // that id column.
                sql = $@" SELECT
                                 [protocolo]
                                ,[titulo]
                                ,[nome]
                                ,[cargo]
                                ,[email]
                                ,[telefone]
                              FROM
                                 [ivcbrasil].[dbo].[associeResponsavel]
                              WHERE 
                                 [protocolo] = {id}
                              ORDER BY 
                                 [idAssocieResponsavel]";

                associe.Responsaveis = connection.Query<Entities.Associe.Responsavel>(sql).ToList();

                // Vehicles are ordered by idAssocieVeiculo in the same way as the responsible
                // people.
                sql = $@" SELECT
                                 [protocolo]
                                ,[titulo]
                                ,[dataLancamento]
                                ,[dataEncerramento]
                                ,[possuiEdicaoDigital]
                                ,[segmento]
                                ,[subsegmento]
                                ,[tipoCirculacao]
                                ,[mediaVeiculo]
                                ,[periodicidade]
                                ,[suplementoDaPublicacao]
                                ,[url]
                                ,[analytics]
                                ,[local]
                                ,[cidade]
                                ,[contribuicao]
                                ,[exibicaoDigital]
                                ,[exibicaoEstatico]
                                ,[modalidadeFixo]
                                ,[modalidadeMovel]
                              FROM 
                                 [ivcbrasil].[dbo].[associeVeiculo]
                              WHERE
                                 [protocolo] = {id}
                              ORDER BY
                                 [idAssocieVeiculo];";

                associe.Veiculos = connection.Query<Entities.Associe.Veiculo>(sql).ToList();


                return associe;

            }
        }

        /// <summary>
        /// Saves a whole application. It returns "OK" on success or the exception message on
        /// failure. The statements run in one transaction, so a failure partway saves nothing.
        /// </summary>
        public string Post(Entities.Associe.Associe associe) {
            try {
                using (var connection = BaseRepository.ConnectionSQL("QUAVOMEX")) {
                    // The connection must already be open before BeginTransaction can be called.
                    connection.Open();
                    // The using declaration disposes the transaction when the connection block
                    // ends. If Commit was not reached, disposing an uncommitted ADO.NET
                    // transaction rolls it back.
                    using var transaction = connection.BeginTransaction();

                    // idAssocieStatus is always set to 1 here. dataHoraStatus and
                    // dataHoraSolicitacao both take DataHoraSolicitacao, formatted to the second.
                    // protocolo is written into the text directly, while the other values are
                    // bound as parameters.
                    var sql = $@"INSERT INTO [ivcbrasil].[dbo].[associe]
                                   ([protocolo]
                                   ,[idAssocieStatus]
                                   ,[dataHoraStatus]
                                   ,[dataHoraSolicitacao]
                                   ,[idFiliacao]
                                   ,[filiacao]
                                   ,[razaoSocial]
                                   ,[cnpj]
                                   ,[inscricaoEstadual]
                                   ,[inscricaoMunicipal]
                                   ,[websiteEmpresa]
                                   ,[cep]
                                   ,[endereco]
                                   ,[nro]
                                   ,[complemento]
                                   ,[bairro]
                                   ,[cidade]
                                   ,[estado]
                                   ,[associado]
                                   ,[estados])
                                 VALUES
                                       ({associe.Pedido.Protocolo}
                                       ,1
                                       ,'{associe.Pedido.DataHoraSolicitacao.ToString("yyyy-MM-dd HH:mm:ss") }' 
                                       ,'{associe.Pedido.DataHoraSolicitacao.ToString("yyyy-MM-dd HH:mm:ss") }' 
                                       ,@idFiliacao
                                       ,@filiacao
                                       ,@razaoSocial
                                       ,@cnpj
                                       ,@inscricaoEstadual
                                       ,@inscricaoMunicipal
                                       ,@websiteEmpresa
                                       ,@cep
                                       ,@endereco
                                       ,@nro
                                       ,@complemento
                                       ,@bairro
                                       ,@cidade
                                       ,@estado
                                       ,@associado
                                       ,@estados)";

                    // estados is kept only when the first vehicle's Contribuicao is exactly
                    // "Regional e Web Sites"; otherwise NULL is stored. An empty Veiculos list
                    // makes Veiculos[0] throw, and Post returns that exception's message.
                    connection.Execute(sql, new {
                        idFiliacao = associe.Pedido.IdFiliacao,
                        filiacao = associe.Pedido.Filiacao,
                        razaoSocial = associe.Pedido.RazaoSocial,
                        cnpj = associe.Pedido.Cnpj,
                        inscricaoEstadual = associe.Pedido.InscricaoEstadual,
                        inscricaoMunicipal = associe.Pedido.InscricaoMunicipal,
                        websiteEmpresa = associe.Pedido.WebsiteEmpresa,
                        cep = associe.Pedido.Cep,
                        endereco = associe.Pedido.Endereco,
                        nro = associe.Pedido.Nro,
                        complemento = associe.Pedido.Complemento,
                        bairro = associe.Pedido.Bairro,
                        cidade = associe.Pedido.Cidade,
                        estado = associe.Pedido.Estado,
                        associado = associe.Pedido.Associado,
                        estados = (associe.Veiculos[0].Contribuicao == "Regional e Web Sites" ? associe.Pedido.Estados : null)
                    }, transaction);

                    // One INSERT per responsible person, in list order, each tied to the header's
                    // protocolo. An empty list adds no rows.
                    foreach (var responsavel in associe.Responsaveis) {
                        sql = $@"INSERT INTO [ivcbrasil].[dbo].[associeResponsavel]
                                       ([protocolo]
                                       ,[titulo]
                                       ,[nome]
                                       ,[cargo]
                                       ,[email]
                                       ,[telefone])
                                     VALUES
                                       ({associe.Pedido.Protocolo}
                                       ,@titulo
                                       ,@nome
                                       ,@cargo
                                       ,@email
                                       ,@telefone)";

                        // Each insert passes the transaction, so it runs in the same unit of work
                        // as the header. Without it, the command would fail on a connection that
                        // has an open transaction.
                        connection.Execute(sql, new {
                            titulo = responsavel.Titulo,
                            nome = responsavel.Nome,
                            cargo = responsavel.Cargo,
                            email = responsavel.Email,
                            telefone = responsavel.Telefone
                        }, transaction);

                    }

                    // One INSERT per vehicle, in list order, with the same protocolo and the same
                    // transaction as the rows above.
                    foreach (var veiculo in associe.Veiculos) {
                        sql = $@"INSERT INTO [ivcbrasil].[dbo].[associeVeiculo]
                                       ([protocolo]
                                       ,[titulo]
                                       ,[dataLancamento]
                                       ,[dataEncerramento]
                                       ,[possuiEdicaoDigital]
                                       ,[segmento]
                                       ,[subsegmento]
                                       ,[tipoCirculacao]
                                       ,[mediaVeiculo]
                                       ,[periodicidade]
                                       ,[suplementoDaPublicacao]
                                       ,[url]
                                       ,[analytics]
                                       ,[local]
                                       ,[cidade]
                                       ,[contribuicao]
                                       ,[exibicaoDigital]
                                       ,[exibicaoEstatico]
                                       ,[modalidadeFixo]
                                       ,[modalidadeMovel])     
                                     VALUES
                                       ({associe.Pedido.Protocolo}
                                       ,@titulo
                                       ,@dataLancamento
                                       ,@dataEncerramento
                                       ,@possuiEdicaoDigital
                                       ,@segmento
                                       ,@subsegmento
                                       ,@tipoCirculacao
                                       ,@mediaVeiculo
                                       ,@periodicidade
                                       ,@suplementoDaPublicacao
                                       ,@url
                                       ,@analytics
                                       ,@local
                                       ,@cidade
                                       ,@contribuicao
                                       ,@exibicaoDigital
                                       ,@exibicaoEstatico
                                       ,@modalidadeFixo
                                       ,@modalidadeMovel)";

                        connection.Execute(sql, new {
                            titulo = veiculo.Titulo,
                            dataLancamento = veiculo.DataLancamento,
                            dataEncerramento = veiculo.DataEncerramento,
                            possuiEdicaoDigital = veiculo.PossuiEdicaoDigital,
                            segmento = veiculo.Segmento,
                            subsegmento = veiculo.SubSegmento,
                            tipoCirculacao = veiculo.TipoCirculacao,
                            mediaVeiculo = veiculo.MediaVeiculo,
                            periodicidade = veiculo.Periodicidade,
                            suplementoDaPublicacao = veiculo.SuplementoDaPublicacao,
                            url = veiculo.Url,
                            analytics = veiculo.Analytics,
                            local = veiculo.Local,
                            cidade = veiculo.Cidade,
                            contribuicao = veiculo.Contribuicao,
                            exibicaoDigital = veiculo.ExibicaoDigital,
                            exibicaoEstatico = veiculo.ExibicaoEstatico,
                            modalidadeFixo = veiculo.ModalidadeFixo,
                            modalidadeMovel = veiculo.ModalidadeMovel
                        }, transaction);

                    }
                    // Nothing written above becomes permanent until this point. An exception
                    // before it rolls back all rows.
                    transaction.Commit();
                }

                // The literal "OK" is the only value that means success. Every other return value
                // is an exception message.
                return "OK";

            }
            catch (Exception ex) {
                // Exceptions from opening the connection, from null properties, or from any
                // statement all end up here as their message text.
                return ex.Message;
            }

        }//Method


    }//Class
}
