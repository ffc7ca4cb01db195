/*
 * Lists example entities by reading every record from the injected unit of work's example
 * repository on a thread-pool thread.
 */
using PELRETIX.Dominio;
using PELRETIX.Infraestrutura.Interfaces;
using PELRETIX.Negocio.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PELRETIX.Negocio
{
    public class ExemploNegocio : IExemploNegocio
    {
        private readonly IUnico _Unico;
               

        /// <summary>
        /// Leaves _Unico null, so ListarExemplos only works on instances built with the IUnico
        /// constructor.
        /// </summary>
        public ExemploNegocio()
        {
           
        }

        public ExemploNegocio(IUnico unico) { _Unico = unico; }

        public async Task<List<Exemplo>> ListarExemplos()
        {
            return await Task.Run(() => _Unico.ExemploRepositorio.ListarTodos().ToList());
        }
    }
}
