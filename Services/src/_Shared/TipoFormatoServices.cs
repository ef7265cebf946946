/*
 * Lists TipoFormato entities by forwarding the call to a repository this service owns, with no
 * processing in between.
 */
using System.Collections.Generic;
using Entities._Shared;
using Repository._Shared;

namespace Services._Shared
{
    public class TipoFormatoServices
    {
        private TipoFormatoRepository _tipoFormatoRepository;

        public TipoFormatoServices()
        {
            _tipoFormatoRepository = new TipoFormatoRepository();
        }

        public IEnumerable<TipoFormato> Get()
        {
            return _tipoFormatoRepository.Get();
        }
    }
}
