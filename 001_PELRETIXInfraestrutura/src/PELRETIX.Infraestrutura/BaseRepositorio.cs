/*
 * Generic Entity Framework Core repository for one entity type. ListarTodos reads straight from
 * the database. Insert, Update and Delete only change what the context tracks, so nothing is
 * written until SaveChanges runs on that same context, as UnitOfWork.Salvar does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PELRETIX.Infraestrutura.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace PELRETIX.Infraestrutura
{
    public class BaseRepositorio<TEntidade> : IDisposable, IBaseRepositorio<TEntidade> where TEntidade : class
    {
        protected Contexto.Contexto contexto;
        private DbSet<TEntidade> dbSet;
        private bool disposed;

        public BaseRepositorio(DbContext contexto)
        {
            // The as-cast yields null for any DbContext that is not a Contexto.Contexto, while
            // dbSet is taken from the argument itself.
            this.contexto = contexto as Contexto.Contexto;
            dbSet = contexto.Set<TEntidade>();
        }

        public virtual IEnumerable<TEntidade> ListarTodos()
        {
            return dbSet.ToList();
        }

        /// <summary>
        /// The filter is applied only when one is given, and the query is deferred: it runs only
        /// when enumerated.
        /// </summary>
        private IQueryable<TChamada> SelectQuery<TChamada>(Expression<Func<TChamada, bool>> filtro = null) where TChamada : class
        {
            IQueryable<TChamada> Query = contexto.Set<TChamada>();
            if (filtro != null)
            {
                Query = Query.Where(filtro);
            }
            return Query;
        }

        public virtual TEntidade Insert(TEntidade entidade)
        {
            dbSet.Add(entidade);
            return entidade;
        }

        public virtual void Update(TEntidade entidadeUpdate)
        {
            // Marks every property modified, attaching a detached entity first, so the whole row
            // is written on save.
            contexto.Entry(entidadeUpdate).State = EntityState.Modified;
        }

        public virtual void Delete(TEntidade entidadeDelete)
        {
            if (contexto.Entry(entidadeDelete).State == EntityState.Detached)
            {
                dbSet.Attach(entidadeDelete);
            }
            dbSet.Remove(entidadeDelete);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The context can be shared, as Unico shares it, so disposing one repository
                    // disposes it for every holder.
                    contexto.Dispose();
                }
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
