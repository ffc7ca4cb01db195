/*
 * Registers the application's services in a dependency injection container: a mapper, a Serilog
 * logger writing to information and error files, a PostgreSQL database context, the unit-of-work
 * type, the repository and the business services. Injetar must run before any of these types are
 * resolved.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PELRETIX.Infraestrutura.Interfaces;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using PELRETIX.Infraestrutura.Modulos;
using PELRETIX.Infraestrutura.Repositorios;
using PELRETIX.Negocio.Classes;
using PELRETIX.Negocio.Interfaces;
using Serilog;
using System;
using System.Configuration;

namespace PELRETIX.Negocio
{
    public class DependenciasUnico
    {
        public static void Injetar(IServiceCollection services)
        {
            #region Mapper automapper                                   
            // No maps are configured, so this mapper has no type mappings until some are added
            // here.
            var config = new MapperConfiguration(mc =>
            {
            });

            services.AddSingleton(config.CreateMapper());
            #endregion


            // Debug is the global minimum, but each file sink applies its own threshold. The info
            // folder receives Information and above, the error folder only Error and above, and 31
            // rolled files are kept per folder.
            var logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.RollingFile(ConfigurationManager.AppSettings["logsInfoFolderPath"], restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}")
            .WriteTo.RollingFile(ConfigurationManager.AppSettings["logsErrorFolderPath"], restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Error, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}")
            .CreateLogger();
            services.AddSingleton<ILogger>(logger);

            // The connection string named Contexto must exist in the config file; if it is
            // missing, the indexer returns null and reading ConnectionString throws when the
            // context is configured.
            services.AddDbContext<PELRETIX.Contexto.Contexto>(opcoes => opcoes.UseNpgsql(ConfigurationManager.ConnectionStrings["Contexto"].ConnectionString));

            // Registered as scoped, so services resolved in one scope share a Unico, while the
            // transient registrations below create a new instance on every resolution.
            services.AddScoped<IUnico, Unico>();
            
            services.AddTransient<IExemploNegocio, ExemploNegocio>();

            services.AddTransient<IMURepository, MURepository>();

            services.AddTransient<IAgendamentoService, AgendamentoService>();
        }
    }
}
