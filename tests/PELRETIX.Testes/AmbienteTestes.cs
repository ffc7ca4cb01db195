using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PELRETIX.Infraestrutura.Helpers;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using PELRETIX.Negocio;
using PELRETIX.Negocio.Interfaces;
using Serilog;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELRETIX.Testes
{
    /// <summary>
    /// Monta o serviço como o Program do Comando faz e sobe a API substituta (stubs/ApiMU) na porta do apiMU.
    /// </summary>
    public static class AmbienteTestes
    {
        /// <summary>
        /// Relative paths are resolved once against the current directory, so the server thread and
        /// the tests use the same files.
        /// </summary>
        public static readonly string ArquivoDados = Path.GetFullPath("agendamentos-testes.json");
        public static readonly string ArquivoRegistros = Path.GetFullPath("registros-testes.txt");
        public static readonly IServiceProvider ServiceProvider;
        public static readonly IMURepository MuRepository;
        public static readonly IAgendamentoService AgendamentoService;
        public static readonly ILogger Logger;

        static AmbienteTestes()
        {
            var porta = new Uri(ConfigurationManager.AppSettings["apiMU"]).Port;
            new Thread(() => ApiMU.Program.Main(new[] { porta.ToString(), ArquivoDados, ArquivoRegistros })) { IsBackground = true }.Start();
            // Polls with TCP connections until the listener answers or 10 seconds pass; the result
            // is ignored, so a server that never started shows up later as failing calls.
            SpinWait.SpinUntil(() => PortaAberta(porta), 10000);

            var services = new ServiceCollection();
            DependenciasUnico.Injetar(services);
            ServiceProvider = services.BuildServiceProvider();
            MuRepository = ServiceProvider.GetRequiredService<IMURepository>();
            AgendamentoService = ServiceProvider.GetRequiredService<IAgendamentoService>();
            Logger = ServiceProvider.GetRequiredService<ILogger>();
            // The service and ElmahErrorWriter get their logger, mapper and repository through
            // these calls, so they are set once here before any test uses them.
            AgendamentoService.DefinirLogger(Logger);
            ElmahErrorWriter.SetInterfaces(ServiceProvider.GetRequiredService<IMapper>(), MuRepository, Logger);
        }

        /// <summary>
        /// Builds one schedule entry in which each extra name becomes a flag set to 1, e.g. (2,
        /// tipo, "08:00:00", "Semanal", "Segunda") gives
        /// {"Id":2,"IdTipoServico":(int)tipo,"Hora":"08:00:00","Semanal":1,"Segunda":1}.
        /// </summary>
        public static JObject Agendamento(int id, TipoServico tipo, string hora, params string[] marcados)
        {
            var agendamento = new JObject { ["Id"] = id, ["IdTipoServico"] = (int)tipo, ["Hora"] = hora };
            foreach (var marcado in marcados)
            {
                agendamento[marcado] = 1;
            }
            return agendamento;
        }

        public static void GravarDados(string senha, params JObject[] agendamentos)
        {
            var dados = new
            {
                Usuario = ConfigurationManager.AppSettings["loginApiMU"],
                Senha = senha,
                BancoDeDados = "PELRETIX_TESTES",
                Agendamentos = agendamentos.GroupBy(a => (string)a["IdTipoServico"]).ToDictionary(g => g.Key, g => g.ToArray())
            };
            File.WriteAllText(ArquivoDados, JsonConvert.SerializeObject(dados));
        }

        public static void GravarDados(params JObject[] agendamentos)
        {
            GravarDados(ConfigurationManager.AppSettings["senhaApiMU"], agendamentos);
        }

        /// <summary>
        /// Texto que cada arquivo ganhou enquanto a ação rodava.
        /// </summary>
        public static string[] TextoNovo(Action acao, params string[] arquivos)
        {
            // Records each file's length and then returns the text after that offset, so the files
            // must only grow during the action; a shrunk file would make Substring throw.
            var antes = arquivos.Select(a => LerTexto(a).Length).ToArray();
            acao();
            return arquivos.Select((a, i) => LerTexto(a).Substring(antes[i])).ToArray();
        }

        public static string LerTexto(string arquivo)
        {
            // A missing file reads as empty, so a file created during the action is returned whole
            // as new text.
            if (!File.Exists(arquivo))
            {
                return "";
            }
            // FileShare.ReadWrite lets this read succeed while the logger or the server still
            // holds the file open for writing.
            using (var leitor = new StreamReader(new FileStream(arquivo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return leitor.ReadToEnd();
            }
        }

        public static string ArquivoLog(string chave)
        {
            // Replaces the {Date} placeholder with today's date as eight digits in yyyyMMdd form,
            // which gives the day's log file.
            return ConfigurationManager.AppSettings[chave].Replace("{Date}", DateTime.Now.ToString("yyyyMMdd"));
        }

        private static bool PortaAberta(int porta)
        {
            try
            {
                // A refused connection throws SocketException and means the listener is not up
                // yet; any other exception propagates.
                new TcpClient("127.0.0.1", porta).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
