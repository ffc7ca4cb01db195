/*
 * Repository for Exemplo entities with only the inherited members, built on the shared Contexto.
 */
using PELRETIX.Dominio;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;

namespace PELRETIX.Infraestrutura.Repositorios
{
    public class ExemploRepositorio : RepositorioGenerico<Exemplo>, IExemploRepositorio
    {
        public ExemploRepositorio(PELRETIX.Contexto.Contexto contexto) : base(contexto)
        {
        }
    }
}
