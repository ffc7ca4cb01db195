/*
 * Declares a generic repository contract for reference-type entities: list all of them, insert one
 * and get it back, update one and delete one.
 */
using System.Collections.Generic;

namespace PELRETIX.Infraestrutura.Interfaces
{
    public interface IBaseRepositorio<TEntidade> where TEntidade : class
    {
        IEnumerable<TEntidade> ListarTodos();
        TEntidade Insert(TEntidade entidade);
        void Update(TEntidade entidadeUpdate);
        void Delete(TEntidade entidadeDelete);
    }
}
