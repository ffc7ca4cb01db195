/*
 * Entry point that builds the dependency container and reads command-line switches to choose which
 * scheduled jobs the Main service object runs. Switches are applied in order, so a later one can
 * override an earlier one. The object then goes to the Windows service host or, on the console
 * path, is started and stopped by key presses. Failures inside the service host are rethrown; any
 * other exception is logged, the log is flushed and -1 is returned instead of 0.
 */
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
            var rodarAtualizacaoPesquisaPrecoNegociacao = false;
            var rodarAtualizacaoPesquisaPreco = false;
            var rodarRemarcacaoPrecoVenda = false;
            // With no recognised switch every job runs, and naming any single job turns this off.
            bool rodarTodasThreads = true;

            var services = new ServiceCollection();
            DependenciasUnico.Injetar(services);
            var serviceProvider = services.BuildServiceProvider();
            var mapper = serviceProvider.GetRequiredService<IMapper>();
            var muRepository = serviceProvider.GetRequiredService<IMURepository>();
            var logger = serviceProvider.GetRequiredService<ILogger>();

            ElmahErrorWriter.SetInterfaces(mapper, muRepository, logger);

            try
            {
                foreach (var item in args)
                {
                    switch (item)
                    {
                        case "APP":
                            rodarAtualizacaoPesquisaPreco = true;
                            rodarTodasThreads = false;
                            break;
                        // X only turns all-jobs mode back on and does not clear flags already set,
                        // so order matters: "APP X" ends with rodarTodasThreads true, while "X
                        // APP" ends with it false.
                        case "X":
                            rodarTodasThreads = true;
                            break;
                        case "RPV":
                            rodarRemarcacaoPrecoVenda = true;
                            rodarTodasThreads = false;
                            break;
                        case "RPN":
                            rodarAtualizacaoPesquisaPrecoNegociacao = true;
                            rodarTodasThreads = false;
                            break;
                        default:
                            break;
                    }
                }

                // The four flags and the resolved repository, scheduling service and logger go to
                // the Main object, which both branches below start.
                var monitorAgendamentoService = new Main(rodarAtualizacaoPesquisaPreco, rodarAtualizacaoPesquisaPrecoNegociacao, rodarRemarcacaoPrecoVenda, rodarTodasThreads, serviceProvider.GetRequiredService<IMURepository>(), serviceProvider.GetRequiredService<IAgendamentoService>(), serviceProvider.GetRequiredService<ILogger>());

                if (modoConsole)
                {
                    Log.Information("Pressione uma tecla para iniciar.");
                    // Each ReadKey blocks: the first starts the jobs, the second stops them, and
                    // the third keeps the window open until a key is pressed.
                    Console.ReadKey(true);

                    monitorAgendamentoService.StartUp();

                    Console.ReadKey(true);
                    monitorAgendamentoService.ShutDown();

                    Log.Information("Serviço parado com sucesso.");
                    Console.ReadKey(true);
                }
                else
                {
                    // Set only around ServiceBase.Run, so that the catch block rethrows failures
                    // raised inside the service host instead of turning them into a -1 exit code.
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
                // A non-zero code reports the failure to whatever launched the process; the normal
                // path returns 0 after the same log flush.
                return -1;
            }
        }
    }
}
