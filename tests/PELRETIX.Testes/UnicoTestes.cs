/*
 * Checks the Exemplo repository reached through IUnico against the database. The test inserts,
 * updates and deletes one Exemplo, commits each step with Salvar, and after each commit reads the
 * list through IExemploNegocio in its own scope to confirm the row changed.
 */
using Microsoft.Extensions.DependencyInjection;
using PELRETIX.Dominio;
using PELRETIX.Infraestrutura.Interfaces;
using PELRETIX.Negocio.Interfaces;
using System.Collections.Generic;
using Xunit;

namespace PELRETIX.Testes
{
    public class UnicoTestes
    {
        private static List<Exemplo> ListarExemplos()
        {
            // Each read uses a new scope, so the business service is resolved apart from the
            // writing scope's instances; .Result blocks until the task completes.
            using (var escopo = AmbienteTestes.ServiceProvider.CreateScope())
            {
                return escopo.ServiceProvider.GetRequiredService<IExemploNegocio>().ListarExemplos().Result;
            }
        }

        [Fact]
        public void UnicoInsereAlteraEExcluiExemploNoBanco()
        {
            using (var escopo = AmbienteTestes.ServiceProvider.CreateScope())
            {
                var unico = escopo.ServiceProvider.GetRequiredService<IUnico>();

                // Insert returns the entity, and its Id, read after Salvar, identifies the row in
                // the later checks.
                var exemplo = unico.ExemploRepositorio.Insert(new Exemplo { Nome = "inserido" });
                unico.Salvar();
                exemplo.Nome = "alterado";
                unico.ExemploRepositorio.Update(exemplo);
                unico.Salvar();
                Assert.Contains(ListarExemplos(), e => e.Id == exemplo.Id && e.Nome == "alterado");

                unico.ExemploRepositorio.Delete(exemplo);
                unico.Salvar();
                Assert.DoesNotContain(ListarExemplos(), e => e.Id == exemplo.Id);
            }
        }
    }
}
