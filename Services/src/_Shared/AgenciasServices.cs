/*
 * Lists Agencia entities by forwarding the call to a repository that this service creates and
 * keeps for its lifetime, adding no checks.
 */
using System.Collections.Generic;
using Entities._Shared;
using Repository._Shared;

namespace Services._Shared
{
    public class AgenciasServices
    {
        private AgenciasRepository _agenciasRepository;

        public AgenciasServices()
        {
            _agenciasRepository = new AgenciasRepository();
        }

        public IEnumerable<Agencia> Get()
        {
            return _agenciasRepository.Get();
        }
    }
}
