/*
 * Runs scheduled price jobs. Each public Processar method first checks whether its next run time
 * has arrived. It then points the base class logger at a per-job daily file, fetches an API token
 * through the repository, lists the schedule entries for one service type, and calls one
 * repository action per entry. Progress goes to the Serilog logger set by DefinirLogger, and
 * exceptions are recorded through ElmahErrorWriter instead of being rethrown. DefinirLogger must
 * be called before any other method, because every method writes to _logger without a null check.
 */
using AutoMapper;
using PELRETIX.Infraestrutura.Helpers;
using PELRETIX.Infraestrutura.Models;
using PELRETIX.Negocio.Interfaces;
using Serilog;
using Serilog.Core;
using System;
using System.Configuration;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;

namespace PELRETIX.Negocio.Classes
{
    public class AgendamentoService : BaseService, IAgendamentoService
    {
        /// <summary>
        /// File logger built by ConfigurarLog and handed to the base class; it is replaced each
        /// time a job runs.
        /// </summary>
        private Logger _log;
        /// <summary>
        /// Logger supplied from outside through DefinirLogger; all logging in this class's methods
        /// goes here.
        /// </summary>
        private ILogger _logger;
        public AgendamentoService(IMapper mapper, IMURepository muRepository) : base(mapper, muRepository)
        {
        }

        public void DefinirLogger(Serilog.ILogger log)
        {
            _logger = log;            
        }
        /// <summary>
        /// Failures are logged and swallowed, so the calling job carries on even when no token was
        /// obtained.
        /// </summary>
        public void ObterTokenApiMU()
        {
            try
            {
                _logger.Information("ObterTokenApiMU- inicio");
                // The logger is passed along so the repository writes to the same sink.
                this._muRepository.ObterTokenApiMU(_logger);

                _logger.Information("ObterTokenApiMU- Fim");
            }
            catch (Exception ex)
            {
                _logger.Information("ObterTokenApiMU- Erro " + ex.Message);
                ElmahErrorWriter.GravarElmahError(ex);
                _logger.Error("Ocorreu erro ao obter Token - verifique se o Site esta ativado");
                _logger.Information("\n\n\nOcorreu erro ao obter Token - verifique se o Site esta ativado\n\n\n");
            }
        }

        public void ProcessarAtualizacaoPesquisaPreco(int idTipoServico, DateTime? dataProximaExecucao)
        {
            // A null next-run time means the job never runs. For example, a next run of 08:00
            // starts on any call made at or after 08:00 and does nothing before it.
            if (dataProximaExecucao.HasValue && DateTime.Now >= dataProximaExecucao)
            {
                _logger.Information("Iniciando processamento [ProcessarAtualizacaoPesquisaPreco] - idTipoServico=" + idTipoServico.ToString()+ " - " + DateTime.Now.ToString());                
                // Set up before the token call, so later base-class logging for this run goes to
                // the job's file.
                ConfigurarLog(TipoServico.ProcessarAtualizacaoPesquisaPreco);
                ObterTokenApiMU();

                try
                {
                    // idTipoServico selects which schedule entries this run processes.
                    var result = this._muRepository.ListarAgendamentoServico(idTipoServico);
                    if (result.HasError)
                    {                        
                        _logger.Information("Erro ao obter Agendamento Servico : " + result.Error.UserMessage);
                        // Throwing here jumps to the catch below, so no entry is processed when
                        // the list can't be read.
                        throw new Exception(result.Error.UserMessage);
                    }
                    foreach (var agendamento in result.Data)
                    {                        
                        _logger.Information(string.Format("Buscando TipoServiço : {0}", agendamento.IdTipoServico));
                        _logger.Information("Atualizando Pesquisa Preço.");
                        var responsePesquisaPreco = this._muRepository.AtualizacaoPesquisaPreco(agendamento.Id);
                        if (responsePesquisaPreco.HasError)
                        {
                            _logger.Information("Ocorreu um erro ao gravar pesquisas pendentes. : " + responsePesquisaPreco.Error.UserMessage);
                            // Throwing inside the loop stops at the first failing entry; entries
                            // after it are not processed in this run.
                            throw new Exception(responsePesquisaPreco.Error.UserMessage);
                        }
                        _logger.Information("");
                        _logger.Information("Atualização Pesquisa de Preço executada com sucesso !");
                        Console.WriteLine("Atualização Pesquisa de Preço executada com sucesso !");
                    }
                }
                catch (Exception ex)
                {                    
                    // Errors are logged and recorded, not rethrown, so the finish message below is
                    // still written.
                    _logger.Information("ProcessarAtualizacaoPesquisaPreco - erro - " + ex);
                    ElmahErrorWriter.GravarElmahError(ex);
                }
                _logger.Information("Finalizado processamento " +
                    "[ProcessarAtualizacaoPesquisaPreco] - idTipoServico=" + idTipoServico.ToString() + " - " + DateTime.Now.ToString());
            }
        }

        public void ProcessarRemarcacaoPrecoVenda(DateTime? dataProximaExecucao)
        {
            if (dataProximaExecucao.HasValue && DateTime.Now >= dataProximaExecucao)
            {
                _logger.Information("Iniciando processamento [ProcessarRemarcacaoPrecoVenda] - " + DateTime.Now.ToString());                
                ConfigurarLog(TipoServico.ProcessarRemarcacaoPrecoVenda);
                ObterTokenApiMU();

                try
                {
                    _logger.Information("Buscando TipoServiço : " + TipoServico.ProcessarRemarcacaoPrecoVenda.ToString());
                    // The enum's numeric value is used as the service type id, unlike the other
                    // job, which takes the id as a parameter.
                    var result = this._muRepository.ListarAgendamentoServico(Convert.ToInt32(TipoServico.ProcessarRemarcacaoPrecoVenda));
                    if (result.HasError)
                    {                        
                        _logger.Information("Erro ao obter Agendamento Servico do tipo " + TipoServico.ProcessarRemarcacaoPrecoVenda.ToString() + " : " + result.Error.UserMessage);
                        throw new Exception(result.Error.UserMessage);
                    }
                    foreach (var agendamento in result.Data)
                    {
                        var response = this._muRepository.RemarcacaoPrecoVenda(agendamento.Id);
                        if (response.HasError)
                        {
                            _logger.Information("Ocorreu um erro ao Remarcar Preço Produto : " + response.Error.UserMessage);
                            // As in the other job, the first failed repricing ends the loop for
                            // the remaining entries.
                            throw new Exception(response.Error.UserMessage);
                        }
                        _logger.Information("Remarcação do Preço de Venda executado com sucesso !");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Information($"ProcessarRemarcacaoPrecoVenda - {TipoServico.ProcessarRemarcacaoPrecoVenda.ToString()} - erro - {ex}");
                    _logger.Error($"ProcessarRemarcacaoPrecoVenda - {TipoServico.ProcessarRemarcacaoPrecoVenda.ToString()} - erro - {ex}");
                    ElmahErrorWriter.GravarElmahError(ex);
                }
                _logger.Information("Finalizado o processamento [ProcessarRemarcacaoPrecoVenda] - " + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Builds a new file logger for the job and installs it as the base class logger used by
        /// LogInfo and LogError.
        /// </summary>
        private void ConfigurarLog(TipoServico tipoServico)
        {
            // In a custom format "/" stands for the culture's date separator, so the Replace only
            // acts where that separator is "/", giving names in the form dd_MM_yyyy.
            string dataArquivo = DateTime.Now.ToString("dd/MM/yyyy").Replace("/", "_");

            // The path is pastaLogs/<job name>/<day>.txt, so each job gets one file per day;
            // shared: true lets several logger instances append to the same file.
            _log = new LoggerConfiguration()
                .WriteTo.File(
                ConfigurationManager.AppSettings["pastaLogs"] + "/" + tipoServico.ToString() + "/" + dataArquivo + ".txt", Serilog.Events.LogEventLevel.Verbose,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}", shared: true).CreateLogger();
            SetLogger(_log);
        }
    }
}
