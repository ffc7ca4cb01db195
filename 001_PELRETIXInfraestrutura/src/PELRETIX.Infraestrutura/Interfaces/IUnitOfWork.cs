/*
 * Disposable unit of work typed by its context, with a single Salvar operation.
 */
using System;

namespace PELRETIX.Infraestrutura.Interfaces
{
    public interface IUnitOfWork<TContexto> : IDisposable
    {
        void Salvar();
    }
}
