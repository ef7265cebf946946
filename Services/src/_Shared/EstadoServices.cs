/*
 * Reads Estado entities, either all of them or one by id, through a repository that the service
 * creates when it is constructed.
 */
using System.Collections.Generic;
using Entities._Shared;
using Repository.Gratuitos;

namespace Services._Shared
{
    public class EstadoServices
    {
        private EstadoRepository _estadoRepository;

        public EstadoServices() {
            _estadoRepository = new EstadoRepository();
        }

        public IEnumerable<Estado> Get() {
            return _estadoRepository.Get();
        }

        /// <summary>
        /// Returns whatever the repository yields for this id, unchanged.
        /// </summary>
        public Estado Get(int id) {
            return _estadoRepository.Get(id);
        }        
    }
}
