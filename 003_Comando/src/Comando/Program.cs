using AutoMapper;
using Serilog;
using System;
using System.ServiceProcess;
using PELRETIX.Infraestrutura.Helpers;
using Microsoft.Extensions.DependencyInjection;
using PELRETIX.Negocio;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using PELRETIX.Negocio.Interfaces;

namespace Comando
{
    class Program
    {
        static int Main(string[] args)
        {
            var modoDebug = false;
            var modoConsole = false;
            var rpaPesquisaPreco = false;
            var rpaNotaFiscal = false;
            var rpaValidadeProduto = false;
            bool comprasFenvino = true;

            var services = new ServiceCollection();
            DependenciasUnico.Injetar(services);
            var serviceProvider = services.BuildServiceProvider();
            var mapper = serviceProvider.GetRequiredService<IMapper>();
            var muWriteRepository = serviceProvider.GetRequiredService<IMURepository>();
            var logger = serviceProvider.GetRequiredService<ILogger>();

            ElmahErrorWriter.SetInterfaces(mapper, muWriteRepository, logger);

            comprasFenvino = true;

            try
            {
                foreach (var item in args)
                {
                    switch (item)
                    {
                        case "APP":
                            rpaNotaFiscal = true;
                            comprasFenvino = false;
                            break;
                        case "X":
                            comprasFenvino = true;
                            break;
                        case "RPV":
                            rpaValidadeProduto = true;
                            comprasFenvino = false;
                            break;
                        case "RPN":
                            rpaPesquisaPreco = true;
                            comprasFenvino = false;
                            break;
                        default:
                            break;
                    }
                }

                var monitorAgendamentoService = new Main(rpaNotaFiscal, rpaPesquisaPreco, rpaValidadeProduto, comprasFenvino, serviceProvider.GetRequiredService<IMURepository>(), serviceProvider.GetRequiredService<IAgendamentoService>(), serviceProvider.GetRequiredService<ILogger>());

                if (modoConsole)
                {
                    Log.Information("Pressione uma tecla para iniciar.");
                    Console.ReadKey(true);

                    monitorAgendamentoService.StartUp();

                    Console.ReadKey(true);
                    monitorAgendamentoService.ShutDown();

                    Log.Information("Serviço parado com sucesso.");
                    Console.ReadKey(true);
                }
                else
                {
                    modoDebug = true;
                    ServiceBase.Run(monitorAgendamentoService);
                    modoDebug = false;
                }

                Log.CloseAndFlush();
                return 0;
            }
            catch (Exception e)
            {
                if (modoDebug)
                {
                    throw;
                }

                Log.Error(e, "Serviço parado com erro." + e.Message);

                if (modoConsole)
                {
                    Log.Information("Pressione uma tecla para encerrar.");
                    Console.ReadKey(true);
                }

                Log.CloseAndFlush();
                return -1;
            }
        }
    }
}
