/*
 * Entity Framework Core context exposing the Exemplo table, configured through the options passed
 * in by the caller.
 */
using Microsoft.EntityFrameworkCore;
using PELRETIX.Dominio;

namespace PELRETIX.Contexto
{
    public class Contexto : DbContext
    {
        public Contexto(DbContextOptions<Contexto> options) : base(options)
        {
        }

        public DbSet<Exemplo> Exemplo { get; set; }
    }
}
