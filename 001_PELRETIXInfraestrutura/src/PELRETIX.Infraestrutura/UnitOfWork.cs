/*
 * Abstract unit of work that commits through the context the subclass hands in. Salvar writes
 * every change tracked by the repositories that share that context.
 */
using PELRETIX.Infraestrutura.Interfaces;
using System;

namespace PELRETIX.Infraestrutura
{
    public abstract class UnitOfWork : IUnitOfWork<Contexto.Contexto>
    {
        private bool _disposed = false;

        protected UnitOfWork(Contexto.Contexto contexto)
        {
            this.Contexto = contexto;
        }

        private Contexto.Contexto _contexto;
        private Contexto.Contexto Contexto 
        { 
            get => _contexto ;
            set => _contexto = value; 
        }
        
        public void Salvar()
        {
            Contexto.SaveChanges();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag and never disposes the context, so its owner must dispose it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            _disposed = true;
        }
    }
}
