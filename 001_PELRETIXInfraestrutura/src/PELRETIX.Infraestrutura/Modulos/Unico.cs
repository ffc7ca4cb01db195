/*
 * Unit of work that builds its repositories on the same Contexto it was given, so one Salvar
 * commits all their pending changes together.
 */
using PELRETIX.Infraestrutura.Interfaces;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using PELRETIX.Infraestrutura.Repositorios;

namespace PELRETIX.Infraestrutura.Modulos
{
    public class Unico : UnitOfWork, IUnico
    {
        /// <summary>
        /// Guarda o contexto do UnitOfWork
        /// </summary>
        private readonly Contexto.Contexto Contexto;

        /// <summary>
        /// Guarda a instância do BD
        /// </summary>
        public Unico(Contexto.Contexto contexto) : base(contexto)
        {
            // Kept here because the base class keeps its own copy private.
            this.Contexto = contexto;
        }

        private IExemploRepositorio _exemplosRepositorio;
        public IExemploRepositorio ExemploRepositorio
        {
            // Built on first access and reused afterwards, sharing this unit of work's context.
            get { return _exemplosRepositorio ?? (_exemplosRepositorio = new ExemploRepositorio(Contexto)); }
        }
    }
}
