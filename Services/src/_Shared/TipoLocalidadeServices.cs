/*
 * Lists TipoLocalidade entities by forwarding the call to a repository the constructor creates,
 * and returns the results exactly as the repository gives them.
 */
using System.Collections.Generic;
using Entities._Shared;
using Repository._Shared;

namespace Services._Shared
{
    public class TipoLocalidadeServices
    {
        private TipoLocalidadeRepository _tipoLocalidadeRepository;

        public TipoLocalidadeServices()
        {
            _tipoLocalidadeRepository = new TipoLocalidadeRepository();
        }

        public IEnumerable<TipoLocalidade> Get()
        {
            return _tipoLocalidadeRepository.Get();
        }
    }
}
