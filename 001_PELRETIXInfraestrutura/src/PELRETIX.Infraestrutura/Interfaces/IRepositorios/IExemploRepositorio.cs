/*
 * Repository contract for Exemplo that adds nothing beyond the generic base.
 */
using PELRETIX.Dominio;

namespace PELRETIX.Infraestrutura.Interfaces.IRepositorios
{
    public interface IExemploRepositorio : IBaseRepositorio<Exemplo>
    {
    }
}
