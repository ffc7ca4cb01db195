/*
 * Contract for listing example entities asynchronously.
 */
using PELRETIX.Dominio;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELRETIX.Negocio.Interfaces
{
    public interface IExemploNegocio
    {
        Task<List<Exemplo>> ListarExemplos();
    }
}
