/*
 * Unit of work over Contexto that exposes the Exemplo repository.
 */
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;

namespace PELRETIX.Infraestrutura.Interfaces
{
    public interface IUnico : IUnitOfWork<Contexto.Contexto>
    {
        IExemploRepositorio ExemploRepositorio { get; }
    }
}
