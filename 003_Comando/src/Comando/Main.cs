/*
 * Runs as a Windows service that starts up to three scheduled worker threads, one per TipoServico
 * value, each enabled by its own flag or by the all-threads flag. StartUp fetches an API token,
 * prepares the XML monitor writer and computes every next-run date from the schedule records
 * before any worker starts. Each worker loops in DoWork: ExecutarServico hands its stored next-run
 * date to the scheduling service and clears it, the last execution is written to the XML monitor,
 * SetarCicloThreads recomputes that worker's date, SyncMonitor checks the stop flag, and the
 * thread sleeps ten seconds. ShutDown raises the per-service stop flags under their locks and then
 * joins the started threads.
 */
using PELRETIX.Infraestrutura.Helpers;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using PELRETIX.Negocio.Interfaces;
using Serilog;
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace Comando
{
    /// <summary>
    /// All scheduling state is static, so every instance shares the flags, threads and next-run
    /// dates, and constructing a second instance overwrites the run flags of the first.
    /// </summary>
    public class Main : ServiceBase
    {
        /// <summary>
        /// One lock per service: ShutDown sets that service's stop flag while holding it, and
        /// SyncMonitor reads the flag while holding it.
        /// </summary>
        private static readonly object SyncAtualizacaoPesquisaPreco = new object();
        private static readonly object SyncAtualizacaoPesquisaPrecoNegociacao = new object();
        private static readonly object SyncRemarcacaoPrecoVenda = new object();

        /// <summary>
        /// Set to true only by ShutDown and never reset here; once true, the matching worker leaves
        /// its loop at its next SyncMonitor call.
        /// </summary>
        private static volatile bool _stoppingAtualizacaoPesquisaPreco;
        private static Thread _workerThreadAtualizacaoPesquisaPreco;
        /// <summary>
        /// Chosen by the constructor; StartUp creates the thread only when this or
        /// _rodarTodasThreads is true, and ShutDown joins under the same condition.
        /// </summary>
        private static volatile bool _rodarAtualizacaoPesquisaPreco = false;

        private static volatile bool _stoppingAtualizacaoPesquisaPrecoNegociacao;
        private static Thread _workerThreadAtualizacaoPesquisaPrecoNegociacao;
        private static volatile bool _rodarAtualizacaoPesquisaPrecoNegociacao = false;

        private static volatile bool _stoppingRemarcacaoPrecoVenda;
        private static Thread _workerThreadRemarcacaoPrecoVenda;
        private static volatile bool _rodarRemarcacaoPrecoVenda = false;

        /// <summary>
        /// Overrides the three individual flags: when true, StartUp starts all three workers and
        /// ShutDown joins all three.
        /// </summary>
        private static volatile bool _rodarTodasThreads = true;

        /// <summary>
        /// SetarCicloThreads fills these from the schedule records; ExecutarServico passes the
        /// current value to the scheduling service and then sets it back to null, so null means no
        /// date has been computed since the last run.
        /// </summary>
        public static DateTime? dataProximaExecucaoAtualizarPesquisaPreco = null;
        public static DateTime? dataProximaExecucaoAtualizarPesquisaPrecoNegociacao = null;
        public static DateTime? dataProximaExecucaoRemarcacaoPrecoVenda = null;

        private readonly IAgendamentoService _agendamentoService;
        private readonly IMURepository _MuRepository;
        private readonly ILogger _logger;

        /// <summary>
        /// The logger is handed to the scheduling service first, before any other call on that
        /// service, and the run flags are then copied into the shared static fields.
        /// </summary>
        public Main(
            bool rodarAtualizacaoPesquisaPreco,
            bool rodarAtualizacaoPesquisaPrecoNegociacao,
            bool rodarRemarcacaoPrecoVenda,
            bool rodarTodasThreads,
            IMURepository muRepository,
            IAgendamentoService agendamentoService,
            ILogger logger)
        {
            _MuRepository = muRepository;
            _agendamentoService = agendamentoService;
            _agendamentoService.DefinirLogger(logger);
            _logger = logger;

            _rodarAtualizacaoPesquisaPreco = rodarAtualizacaoPesquisaPreco;
            _rodarAtualizacaoPesquisaPrecoNegociacao = rodarAtualizacaoPesquisaPrecoNegociacao;
            _rodarRemarcacaoPrecoVenda = rodarRemarcacaoPrecoVenda;
            _rodarTodasThreads = rodarTodasThreads;
            Console.WriteLine("Rodar Todas as Threads = " + rodarTodasThreads.ToString());
        }

        /// <summary>
        /// StartUp runs before base.OnStart, so any exception it throws, such as a failed token
        /// request, ends the start before any worker thread exists.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            StartUp();
            base.OnStart(args);
        }

        /// <summary>
        /// The order matters: the token and the XML monitor are set up first, then
        /// SetarCicloThreads(null) computes all three next-run dates, so each worker's first
        /// ExecutarServico call receives a computed date whenever a schedule record exists.
        /// </summary>
        public void StartUp()
        {
            string versao = "1.02";
            _logger.Information("");
            _logger.Information($"Monitor Agendamento Iniciado. [{DateTime.Now}]");
            _logger.Information("API PELRETIX : " + ConfigurationManager.AppSettings["apiMU"]);
            _logger.Information("Versão : " + versao);
            _logger.Information("Usuario1 : " + ConfigurationManager.AppSettings["loginApiMU"]);

            Console.WriteLine("");
            Console.WriteLine($"Monitor Agendamento Iniciado. [{DateTime.Now}]");
            Console.WriteLine("API PELRETIX : " + ConfigurationManager.AppSettings["apiMU"]);
            Console.WriteLine("Versão : " + versao);

            // A token failure is logged and rethrown, so startup stops here and no thread is
            // created.
            try
            {
                _agendamentoService.ObterTokenApiMU();
            }
            catch (Exception e)
            {
                _logger.Information("Erro ao obter token API PELRETIX: " + e.Message);
                _logger.Error("Erro ao obter token API PELRETIX: " + e.Message);
                throw;
            }

            XmlMonitorAgendamentoWriter.SetLogger(_logger);

            _logger.Information("Configurando arquivo XML do monitor.");
            Console.WriteLine("Configurando arquivo XML do monitor.");
            // Runs before SetarCicloThreads and the workers, which call UpdateTimeToExecution,
            // UpdateLastExecution and GetTempoEspera on the same writer.
            XmlMonitorAgendamentoWriter.Check();
            _logger.Information("Arquivo XML configurado com sucesso.");
            Console.WriteLine("Arquivo XML configurado com sucesso.");

            // A null name refreshes all three services, including those whose threads will not be
            // started; a repository error inside is logged there and not rethrown, so startup
            // continues with whatever dates were obtained.
            SetarCicloThreads(null);

            // The defaultCulture setting is applied to every worker thread and governs the
            // ToShortDateString comparisons in CalculaProximaExecucao and the date formatting in
            // log lines; a missing setting makes this constructor throw.
            var culture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["defaultCulture"]);

            if (_rodarAtualizacaoPesquisaPreco || _rodarTodasThreads)
            {
                // Threads are created in the default foreground mode, so the process keeps running
                // until each one leaves DoWork; the lambda passes the enum name, which is the
                // string ExecutarServico and SyncMonitor switch on.
                _workerThreadAtualizacaoPesquisaPreco = new Thread(() => DoWork(TipoServico.AtualizacaoPesquisaPreco.ToString())) { CurrentCulture = culture, CurrentUICulture = culture };
                _workerThreadAtualizacaoPesquisaPreco.Start();
            }

            if (_rodarAtualizacaoPesquisaPrecoNegociacao || _rodarTodasThreads)
            {
                _workerThreadAtualizacaoPesquisaPrecoNegociacao = new Thread(() => DoWork(TipoServico.AtualizacaoPesquisaPrecoNegociacao.ToString())) { CurrentCulture = culture, CurrentUICulture = culture };
                _workerThreadAtualizacaoPesquisaPrecoNegociacao.Start();
            }

            if (_rodarRemarcacaoPrecoVenda || _rodarTodasThreads)
            {
                _workerThreadRemarcacaoPrecoVenda = new Thread(() => DoWork(TipoServico.RemarcacaoPrecoVenda.ToString())) { CurrentCulture = culture, CurrentUICulture = culture };
                _workerThreadRemarcacaoPrecoVenda.Start();
            }
        }

        /// <summary>
        /// Per-service loop: run, record, reschedule, check for stop, sleep ten seconds. An
        /// exception from any of the first three steps is logged and the loop continues, so a
        /// failing run is retried on the next pass.
        /// </summary>
        private void DoWork(string serviceName)
        {
            while (true)
            {
                #region Executa o serviço
                try
                {
                    // If this throws, the next-run date has not been cleared yet and
                    // SetarCicloThreads is skipped, so the retry passes the same date again; if
                    // UpdateLastExecution throws instead, the date is already null and stays null
                    // for the next run.
                    ExecutarServico(serviceName);

                    XmlMonitorAgendamentoWriter.UpdateLastExecution(serviceName, DateTime.Now);

                    SetarCicloThreads(serviceName);
                }
                catch (Exception e)
                {
                    // Only one level is unwrapped: an AggregateException found as the inner
                    // exception has each of its inner exceptions logged, using the deeper inner
                    // message when there is one; otherwise the inner message is preferred over the
                    // outer one.
                    if (e.InnerException is AggregateException)
                    {
                        var aggregateException = (AggregateException)e.InnerException;

                        foreach (var innerException in aggregateException.InnerExceptions)
                        {
                            if (innerException.InnerException == null)
                            {
                                _logger.Error($"Thread [{serviceName}] - Error: {innerException.Message} - {DateTime.Now}");
                            }
                            else
                            {
                                _logger.Error($"Thread [{serviceName}] - Error: {innerException.InnerException.Message} - {DateTime.Now}");
                            }

                        }
                    }
                    else
                    {
                        if (e.InnerException == null)
                        {
                            _logger.Error($"Thread [{serviceName}] - Error: {e.Message} - {DateTime.Now}");
                        }
                        else
                        {
                            _logger.Error($"Thread [{serviceName}] - Error: {e.InnerException.Message} - {DateTime.Now}");
                        }
                    }
                }
                #endregion

                // The stop flag is checked only here, after a full pass, so a stop request waits
                // for the current ExecutarServico call to return.
                if (SyncMonitor(serviceName))
                    break;

                // A stop requested during this sleep is seen only after the next full run, so
                // ShutDown's Join can wait for the rest of the sleep plus one more execution.
                Thread.Sleep(10000);
            }
        }

        protected override void OnStop()
        {
            ShutDown();
            base.OnStop();
        }

        /// <summary>
        /// Stop flags are set for all three services, including ones never started, then each
        /// started thread is joined in turn, blocking the caller (OnStop) until every worker has
        /// left DoWork.
        /// </summary>
        public void ShutDown()
        {
            #region Encerrando a thread

            lock (SyncAtualizacaoPesquisaPreco)
            {
                _stoppingAtualizacaoPesquisaPreco = true;
                // The worker notices the flag through SyncMonitor, which reads it under this same
                // lock.
                Monitor.Pulse(SyncAtualizacaoPesquisaPreco);
            }

            lock (SyncAtualizacaoPesquisaPrecoNegociacao)
            {
                _stoppingAtualizacaoPesquisaPrecoNegociacao = true;
                Monitor.Pulse(SyncAtualizacaoPesquisaPrecoNegociacao);
            }

            lock (SyncRemarcacaoPrecoVenda)
            {
                _stoppingRemarcacaoPrecoVenda = true;
                Monitor.Pulse(SyncRemarcacaoPrecoVenda);
            }
            #endregion

            if (_rodarAtualizacaoPesquisaPreco || _rodarTodasThreads)
            {
                // The null-conditional covers a thread that was never created, for example when
                // StartUp stopped at the token request while the run flags were already set.
                _workerThreadAtualizacaoPesquisaPreco?.Join();
            }

            if (_rodarAtualizacaoPesquisaPrecoNegociacao || _rodarTodasThreads)
            {
                _workerThreadAtualizacaoPesquisaPrecoNegociacao?.Join();
            }

            if (_rodarRemarcacaoPrecoVenda || _rodarTodasThreads)
            {
                _workerThreadRemarcacaoPrecoVenda?.Join();
            }
        }

        /// <summary>
        /// Both price-survey services share ProcessarAtualizacaoPesquisaPreco and are told apart by
        /// the integer value of their TipoServico; the date passed is the one SetarCicloThreads
        /// computed, and setting it to null afterwards marks it as consumed. An unknown name does
        /// nothing.
        /// </summary>
        private void ExecutarServico(string service)
        {
            switch (service)
            {
                case "AtualizacaoPesquisaPreco":
                    _agendamentoService.ProcessarAtualizacaoPesquisaPreco(Convert.ToInt32(TipoServico.AtualizacaoPesquisaPreco), dataProximaExecucaoAtualizarPesquisaPreco);
                    dataProximaExecucaoAtualizarPesquisaPreco = null;
                    break;
                case "AtualizacaoPesquisaPrecoNegociacao":
                    _agendamentoService.ProcessarAtualizacaoPesquisaPreco(Convert.ToInt32(TipoServico.AtualizacaoPesquisaPrecoNegociacao), dataProximaExecucaoAtualizarPesquisaPrecoNegociacao);
                    dataProximaExecucaoAtualizarPesquisaPrecoNegociacao = null;
                    break;
                case "RemarcacaoPrecoVenda":
                    _agendamentoService.ProcessarRemarcacaoPrecoVenda(dataProximaExecucaoRemarcacaoPrecoVenda);
                    dataProximaExecucaoRemarcacaoPrecoVenda = null;
                    break;
            }
        }

        /// <summary>
        /// Returns true when the worker must stop, reading the service's flag under the same lock
        /// ShutDown takes to set it. Otherwise it logs the wait time reported by the XML monitor
        /// and returns false, which is also the result for an unrecognised name.
        /// </summary>
        private bool SyncMonitor(string serviceName)
        {
            switch (serviceName)
            {
                case "AtualizacaoPesquisaPreco":
                    lock (SyncAtualizacaoPesquisaPreco)
                    {
                        if (_stoppingAtualizacaoPesquisaPreco)
                            return true;

                        #region Monitora a proxima execução da Thread
                        var tempoExecucao = XmlMonitorAgendamentoWriter.GetTempoEspera(serviceName);
                        _logger.Information($"Thread [{serviceName}] - Próxima execução em: {tempoExecucao}");
                        Console.WriteLine($"Thread [{serviceName}] - Próxima execução em: {tempoExecucao}");
                        #endregion

                        if (_stoppingAtualizacaoPesquisaPreco)
                            return true;
                    }
                    break;
                case "AtualizacaoPesquisaPrecoNegociacao":
                    lock (SyncAtualizacaoPesquisaPrecoNegociacao)
                    {
                        if (_stoppingAtualizacaoPesquisaPrecoNegociacao)
                            return true;

                        #region Monitora a proxima execução da Thread
                        var tempoExecucao = XmlMonitorAgendamentoWriter.GetTempoEspera(serviceName);
                        _logger.Information($"Thread [{serviceName}] - Próxima execução em: {tempoExecucao}");
                        Console.WriteLine($"Thread [{serviceName}] - Próxima execução em: {tempoExecucao}");
                        #endregion

                        if (_stoppingAtualizacaoPesquisaPrecoNegociacao)
                            return true;
                    }
                    break;
                case "RemarcacaoPrecoVenda":
                    lock (SyncRemarcacaoPrecoVenda)
                    {
                        if (_stoppingRemarcacaoPrecoVenda)
                            return true;

                        #region Monitora a proxima execução da Thread
                        var tempoExecucao = XmlMonitorAgendamentoWriter.GetTempoEspera(serviceName);
                        _logger.Information($"Thread [{serviceName}] - Próxima execução em: {tempoExecucao}");
                        Console.WriteLine($"Thread [{serviceName}] - Próxima execução em: {tempoExecucao}");
                        #endregion

                        if (_stoppingRemarcacaoPrecoVenda)
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// A null or empty name refreshes all three services, while a service name refreshes only
        /// that one. Each uses only the first schedule record returned for its TipoServico value,
        /// turns it into a date with CalculaProximaExecucao and writes that date to the XML
        /// monitor.
        /// </summary>
        private void SetarCicloThreads(string serviceName)
        {
            try
            {
                #region Pesquisa Preço
                if (string.IsNullOrEmpty(serviceName) || serviceName == TipoServico.AtualizacaoPesquisaPreco.ToString())
                {
                    var cicloAtualizarPesquisaPreco = _MuRepository.ListarAgendamentoServico(Convert.ToInt32(TipoServico.AtualizacaoPesquisaPreco));
                    if (cicloAtualizarPesquisaPreco.HasError)
                    {
                        _logger.Error("Erro ao atualizar ciclo de vida da Thread : " + TipoServico.AtualizacaoPesquisaPreco.ToString());
                        // This throw lands in the catch at the end of the method, so with a null
                        // name a failure here also skips the services below it, and the caller
                        // never sees the error.
                        throw new Exception(cicloAtualizarPesquisaPreco.Error.UserMessage);
                    }

                    // With no record, the previous value is left as it was; after a run that value
                    // is null, because ExecutarServico cleared it.
                    if (cicloAtualizarPesquisaPreco.Data.Count > 0)
                    {
                        dataProximaExecucaoAtualizarPesquisaPreco = CalculaProximaExecucao(cicloAtualizarPesquisaPreco.Data.First());
                        _logger.Information("AtualizacaoPesquisaPreco  data proxima execucao calculada - " + dataProximaExecucaoAtualizarPesquisaPreco);
                        XmlMonitorAgendamentoWriter.UpdateTimeToExecution(TipoServico.AtualizacaoPesquisaPreco.ToString(), dataProximaExecucaoAtualizarPesquisaPreco.Value);
                    }
                    else
                    {
                        _logger.Error("AtualizacaoPesquisaPreco  - Não foi encontrado nenhum registro - AtualizacaoPesquisaPreco - verifique se a tabela AGENDAMENTOSERVICO possui registros");
                    }
                }
                #endregion

                #region Pesquisa Preco Negociacao
                if (string.IsNullOrEmpty(serviceName) || serviceName == TipoServico.AtualizacaoPesquisaPrecoNegociacao.ToString())
                {
                    var cicloAtualizarPesquisaPrecoNegociacao = _MuRepository.ListarAgendamentoServico(Convert.ToInt32(TipoServico.AtualizacaoPesquisaPrecoNegociacao));
                    if (cicloAtualizarPesquisaPrecoNegociacao.HasError)
                    {
                        _logger.Error("Erro ao atualizar ciclo de vida da Thread : " + TipoServico.AtualizacaoPesquisaPrecoNegociacao.ToString());
                        throw new Exception(cicloAtualizarPesquisaPrecoNegociacao.Error.UserMessage);
                    }

                    if (cicloAtualizarPesquisaPrecoNegociacao.Data.Count > 0)
                    {
                        dataProximaExecucaoAtualizarPesquisaPrecoNegociacao = CalculaProximaExecucao(cicloAtualizarPesquisaPrecoNegociacao.Data.First());
                        _logger.Information("AtualizacaoPesquisaPreco  data proxima execucao calculada - " + dataProximaExecucaoAtualizarPesquisaPrecoNegociacao);
                        XmlMonitorAgendamentoWriter.UpdateTimeToExecution(TipoServico.AtualizacaoPesquisaPrecoNegociacao.ToString(), dataProximaExecucaoAtualizarPesquisaPrecoNegociacao.Value);
                    }
                    else
                    {
                        _logger.Error("AtualizacaoPesquisaPreco  - Não foi encontrado nenhum registro - AtualizacaoPesquisaPrecoNegociacao - verifique se a tabela AGENDAMENTOSERVICO possui registros");
                    }
                }
                #endregion

                #region Remarcação de Preço de Venda
                if (string.IsNullOrEmpty(serviceName) || serviceName == TipoServico.RemarcacaoPrecoVenda.ToString())
                {
                    var cicloAtualizarRemarcacaoPrecoVenda = _MuRepository.ListarAgendamentoServico(Convert.ToInt32(TipoServico.RemarcacaoPrecoVenda));
                    if (cicloAtualizarRemarcacaoPrecoVenda.HasError)
                    {
                        _logger.Error("Erro ao atualizar ciclo de vida da Thread : " + TipoServico.RemarcacaoPrecoVenda.ToString());
                        throw new Exception(cicloAtualizarRemarcacaoPrecoVenda.Error.UserMessage);
                    }

                    if (cicloAtualizarRemarcacaoPrecoVenda.Data.Count > 0)
                    {
                        dataProximaExecucaoRemarcacaoPrecoVenda = CalculaProximaExecucao(cicloAtualizarRemarcacaoPrecoVenda.Data.First());
                        _logger.Information("RemarcacaoPrecoVenda  data proxima execucao calculada - " + dataProximaExecucaoRemarcacaoPrecoVenda);
                        XmlMonitorAgendamentoWriter.UpdateTimeToExecution(TipoServico.RemarcacaoPrecoVenda.ToString(), dataProximaExecucaoRemarcacaoPrecoVenda.Value);
                    }
                    else
                    {
                        _logger.Error("AtualizacaoPesquisaPreco  - Não foi encontrado nenhum registro - RemarcacaoPrecoVenda - verifique se a tabela AGENDAMENTOSERVICO possui registros");
                    }
                }
                #endregion

            }
            catch (Exception e)
            {
                // Every error, including repository failures and CalculaProximaExecucao
                // exceptions, stops here, so DoWork's catch is never reached from this method.
                _logger.Error("SetarCicloThreads - ERRO " + e?.ToString());
            }
        }

        /// <summary>
        /// Reads ciclo.Hora as hours:minutes:seconds and picks the mode from the first of Diario,
        /// Semanal and Mensal that equals 1; today qualifies only when the scheduled time is still
        /// strictly later than now. If no mode matches, or the monthly search finds nothing, the
        /// result is DateTime.Now.
        /// </summary>
        private DateTime CalculaProximaExecucao(PELRETIX.Infraestrutura.Models.AgendamentoServicoContract ciclo)
        {
            try
            {
                _logger.Information("CalculaProximaExecucao - " + ciclo?.ToString());

                var agora = DateTime.Now;

                #region Proxima Execução

                #region Tempo do Ciclo
                var auxDataProximaExecucao = DateTime.Now;
                // Hora must have at least three colon-separated parts; fewer parts, non-numeric
                // text or out-of-range values throw and reach the catch below.
                int hora = Convert.ToInt32(ciclo.Hora.Split(':')[0]);
                int min = Convert.ToInt32(ciclo.Hora.Split(':')[1]);
                int sec = Convert.ToInt32(ciclo.Hora.Split(':')[2]);

                var tempoCiclo = new DateTime(agora.Year, agora.Month, agora.Day, hora, min, sec);
                #endregion

                // Example: Hora 08:30:00 at 09:00 gives tomorrow at 08:30:00, and at 07:00 it
                // gives today at 08:30:00; at exactly 08:30:00 the strict comparison fails, so the
                // result is tomorrow.
                if (ciclo.Diario == 1)
                {
                    if (Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                    {
                        return tempoCiclo;
                    }
                    return tempoCiclo.AddDays(1);
                }
                else if (ciclo.Semanal == 1)
                {
                    // Walks forward one day at a time from today, eight checks in all, and stops
                    // at the first day whose weekday flag is 1; today counts only if its time has
                    // not passed, and the eighth check lets that same weekday be found a week
                    // later. Example: Monday and Thursday enabled, Hora 10:00:00, now Monday
                    // 11:00, gives Thursday at 10:00:00. With no weekday flag set, the loop ends
                    // at today plus eight days.
                    for (int i = 0; i <= 7; i++)
                    {
                        if (ciclo.Domingo == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Sunday
                            && auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                            break;
                        else if (ciclo.Domingo == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Sunday
                            && auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                            break;

                        else if (ciclo.Segunda == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Monday
                            && auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                            break;
                        else if (ciclo.Segunda == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Monday
                            && auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                            break;

                        else if (ciclo.Terca == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Tuesday
                            && auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                            break;
                        else if (ciclo.Terca == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Tuesday
                            && auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                            break;

                        else if (ciclo.Quarta == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Wednesday
                            && auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                            break;
                        else if (ciclo.Quarta == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Wednesday
                            && auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                            break;

                        else if (ciclo.Quinta == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Thursday
                            && auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                            break;
                        else if (ciclo.Quinta == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Thursday
                            && auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                            break;

                        else if (ciclo.Sexta == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Friday
                            && auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                            break;
                        else if (ciclo.Sexta == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Friday
                            && auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                            break;


                        else if (ciclo.Sabado == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Saturday
                            && auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                            break;
                        else if (ciclo.Sabado == 1 && auxDataProximaExecucao.DayOfWeek == DayOfWeek.Saturday
                            && auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                            break;

                        auxDataProximaExecucao = auxDataProximaExecucao.AddDays(1);
                    }

                    // Only the date part of the walked value is kept; the time of day comes from
                    // Hora.
                    return new DateTime(auxDataProximaExecucao.Year, auxDataProximaExecucao.Month, auxDataProximaExecucao.Day, hora, min, sec);
                }
                else if (ciclo.Mensal == 1)
                {
                    // DiasMensal holds either ULTIMO as its first entry, meaning the month's last
                    // day, or day numbers written with two digits, because they are matched
                    // against j.ToString("00"); an entry "5" never matches day 5.
                    var listaDiasMensal = ciclo.DiasMensal.Split(',').ToList();

                    // Up to thirteen passes, each covering one month starting with the current
                    // one, so an enabled day in the same month a year ahead can still be found.
                    for (int i = 0; i <= 12; i++)
                    {
                        string[] meses = { "Janeiro", "Fevereiro", "Marco", "Abril", "Maio", "Junho", "Julho", "Agosto", "Setembro", "Outubro", "Novembro", "Dezembro" };

                        // The month flag is read by reflection from the property named after the
                        // month, for example Marco for March; a missing property yields 0 through
                        // GetPropValue<int>, and that month is skipped.
                        if (GetPropValue<int>(ciclo, meses[auxDataProximaExecucao.Month - 1]) == 1)
                        {
                            // The first day of the following month minus one day gives the last
                            // day of this month; a leap-year February gives the 29th.
                            DateTime primeiroDiaMes = new DateTime(auxDataProximaExecucao.Year, auxDataProximaExecucao.Month, 1);
                            primeiroDiaMes = primeiroDiaMes.AddMonths(1);

                            var ultimoDia = primeiroDiaMes.AddDays(-1);

                            if (listaDiasMensal[0] == "ULTIMO")
                            {

                                // The last day is accepted unless it is today and its time has
                                // already passed; in that case the search moves on one month.
                                if (ultimoDia.ToShortDateString() == DateTime.Now.ToShortDateString() && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                                {
                                    return new DateTime(ultimoDia.Year, ultimoDia.Month, ultimoDia.Day, hora, min, sec);
                                }
                                else if (ultimoDia.ToShortDateString() != DateTime.Now.ToShortDateString())
                                {
                                    return new DateTime(ultimoDia.Year, ultimoDia.Month, ultimoDia.Day, hora, min, sec);
                                }

                                auxDataProximaExecucao = auxDataProximaExecucao.AddMonths(1);
                            }
                            else
                            {
                                // Scans from the walked date's day to the month's end, advancing
                                // the walked date together with j so the two stay in step; after
                                // the scan, the walked date is the first of the next month.
                                // Example: DiasMensal 05,20 on the 10th gives the 20th of this
                                // month; on the 25th the scan runs out and the next pass starts at
                                // day 1 and returns the 5th.
                                for (int j = auxDataProximaExecucao.Day; j <= ultimoDia.Day; j++)
                                {
                                    if (listaDiasMensal.Contains(j.ToString("00")))
                                    {
                                        if (auxDataProximaExecucao.ToShortDateString() == DateTime.Now.ToShortDateString()
                                            && Tempo1MaiorQueTempo2(hora, min, sec, agora.Hour, agora.Minute, agora.Second))
                                        {
                                            return new DateTime(auxDataProximaExecucao.Year, auxDataProximaExecucao.Month, j, hora, min, sec);
                                        }
                                        else if (auxDataProximaExecucao.ToShortDateString() != DateTime.Now.ToShortDateString())
                                        {
                                            return new DateTime(auxDataProximaExecucao.Year, auxDataProximaExecucao.Month, j, hora, min, sec);
                                        }
                                    }

                                    auxDataProximaExecucao = auxDataProximaExecucao.AddDays(1);
                                }
                            }
                        }
                        else
                        {
                            // A disabled month jumps to the first day of the next month, so the
                            // day scan there starts at day 1.
                            auxDataProximaExecucao = new DateTime(auxDataProximaExecucao.Year, auxDataProximaExecucao.Month, 1).AddMonths(1);
                        }
                    }

                }
                #endregion
            }
            catch (Exception)
            {
                // Any failure is logged and rethrown as a new Exception that carries only the
                // record text, without the original exception attached.
                _logger.Information("CalculaProximaExecucao - Erro " + ciclo?.ToString());
                _logger.Error("CalculaProximaExecucao - Erro " + ciclo?.ToString());
                Console.WriteLine("CalculaProximaExecucao - Erro " + ciclo?.ToString());
                throw new Exception("CalculaProximaExecucao - Erro " + ciclo?.ToString());
            }

            // Reached when no mode flag is 1 or thirteen monthly passes find no day;
            // SetarCicloThreads then stores and publishes the current time as the next run.
            return DateTime.Now;
        }

        /// <summary>
        /// Compares two times of day by placing both on today's date and returns true only when the
        /// first is strictly later, so equal times count as already passed; an hour above 23, or
        /// minutes or seconds above 59, make the DateTime constructor throw.
        /// </summary>
        private bool Tempo1MaiorQueTempo2(int hora1, int min1, int seg1, int hora2, int min2, int seg2)
        {
            var agora = DateTime.Now;

            var hora1Aux = new DateTime(agora.Year, agora.Month, agora.Day, hora1, min1, seg1);
            var hora2Aux = new DateTime(agora.Year, agora.Month, agora.Day, hora2, min2, seg2);

            if (hora1Aux > hora2Aux)
                return true;

            return false;
        }

        /// <summary>
        /// Follows a dotted property path, so "A.B" reads B from the value of A, and returns null
        /// as soon as a step is null or names no public property.
        /// </summary>
        public object GetPropValue(object obj, string name)
        {
            foreach (string part in name.Split('.'))
            {
                if (obj == null) { return null; }

                Type type = obj.GetType();
                PropertyInfo info = type.GetProperty(part);
                if (info == null) { return null; }

                obj = info.GetValue(obj, null);
            }
            return obj;
        }

        /// <summary>
        /// Turns a null from the path lookup into default(T), so a missing property reads as 0 when
        /// T is int.
        /// </summary>
        public T GetPropValue<T>(object obj, string name)
        {
            object retval = GetPropValue(obj, name);
            if (retval == null) { return default(T); }

            // throws InvalidCastException if types are incompatible
            return (T)retval;
        }

        /// <summary>
        /// Takes effect only for a StartUp or ShutDown that runs after this call; threads that have
        /// already started are not affected.
        /// </summary>
        public void RodarTodasThreads()
        {
            _rodarTodasThreads = true;
        }
    }
}
