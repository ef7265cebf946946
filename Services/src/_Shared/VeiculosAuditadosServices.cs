/*
 * Lists VeiculosAuditados entities through a repository created in the constructor; the service
 * adds nothing, so contents and ordering come entirely from the repository.
 */
using System.Collections.Generic;
using Entities._Shared;
using Repository._Shared;

namespace Services._Shared
{
    public class VeiculosAuditadosServices
    {
        private VeiculosAuditadosRepository _veiculosAuditadosRepository;

        public VeiculosAuditadosServices()
        {
            _veiculosAuditadosRepository = new VeiculosAuditadosRepository();
        }

        public IEnumerable<VeiculosAuditados> Get()
        {
            return _veiculosAuditadosRepository.Get();
        }
    }
}
