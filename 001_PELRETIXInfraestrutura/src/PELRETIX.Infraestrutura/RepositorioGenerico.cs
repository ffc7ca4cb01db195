/*
 * Concrete repository base that requires a Contexto.Contexto and passes it unchanged to
 * BaseRepositorio.
 */
using PELRETIX.Infraestrutura.Interfaces;

namespace PELRETIX.Infraestrutura
{
    public class RepositorioGenerico<TEntidade> : BaseRepositorio<TEntidade>, IBaseRepositorio<TEntidade> where TEntidade : class
    {
        public RepositorioGenerico(PELRETIX.Contexto.Contexto contexto) : base(contexto)
        {
        }
    }
}
