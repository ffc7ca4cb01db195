/*
 * Keeps an XML file of scheduled integrations, one Integracao element per job name holding its
 * wait time in minutes and its next and last run times. Check is meant to run first: it creates
 * the file with an empty MonitorAgendamento root if absent and adds entries for the three
 * TipoServico names using the configured default time. Later lookups and updates each reload the
 * whole file, act on the first element whose Nome matches, and save it back. They hold a shared
 * lock and retry every 2.5 seconds for as long as loading or saving throws, such as when another
 * process holds the file.
 */
using Serilog;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using PELRETIX.Infraestrutura.Helpers;

namespace Comando
{
    public class XmlMonitorAgendamentoWriter
    {
        /// <summary>
        /// Must be set through SetLogger before Check or any retry, since those log through it
        /// without a null check.
        /// </summary>
        private static ILogger _logger;
        /// <summary>
        /// Folder and file name are joined with no separator, so xmlFolderPath needs its trailing
        /// separator for the file to land inside that folder.
        /// </summary>
        private static readonly string XmlPath = string.Concat(
            ConfigurationManager.AppSettings["xmlFolderPath"],
            ConfigurationManager.AppSettings["xmlFileName"]);

        /// <summary>
        /// Shared by every lookup and update, so threads of this process do not read and rewrite
        /// the file at the same time.
        /// </summary>
        private static object thisLock = new object();


        public static void CreateXml()
        {
            var xmlFolderPath = ConfigurationManager.AppSettings["xmlFolderPath"];

            if (!Directory.Exists(xmlFolderPath))
            {
                Directory.CreateDirectory(xmlFolderPath);
            }

            // XmlTextWriter replaces any file already at this path, leaving only the empty root
            // element.
            var xml = new XmlTextWriter(XmlPath, null);

            xml.WriteStartDocument();
            xml.Formatting = Formatting.Indented;
            xml.WriteStartElement("MonitorAgendamento");
            xml.WriteFullEndElement();
            xml.Close();
        }

        public static void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        public static void Check()
        {
            if (!File.Exists(XmlPath))
            {
                CreateXml();
            }

            // Parsed once for each missing entry; int.Parse throws when the setting is absent or
            // not a whole number.
            var integracaoDefaultTime = ConfigurationManager.AppSettings["defaultTime"];

            if (!IsIntegrated(TipoServico.AtualizacaoPesquisaPreco.ToString()))
            {
                AddIntegration(TipoServico.AtualizacaoPesquisaPreco.ToString(), int.Parse(integracaoDefaultTime));
            }

            if (!IsIntegrated(TipoServico.RemarcacaoPrecoVenda.ToString()))
            {
                AddIntegration(TipoServico.RemarcacaoPrecoVenda.ToString(), int.Parse(integracaoDefaultTime));
            }

            if (!IsIntegrated(TipoServico.AtualizacaoPesquisaPrecoNegociacao.ToString()))
            {
                AddIntegration(TipoServico.AtualizacaoPesquisaPrecoNegociacao.ToString(), int.Parse(integracaoDefaultTime));
            }

            _logger.Information("Arquivo XML verificado com sucesso.");
        }

        private static void AddIntegration(string nome, int tempo)
        {
            if (!File.Exists(XmlPath))
            {
                CreateXml();
            }

            var agendamento = new XElement("Integracao");

            agendamento.Add(new XAttribute("Nome", nome));
            agendamento.Add(new XAttribute("TempoEspera", tempo));
            // Both run times start empty, which makes GetTempoEspera fall back to the current time
            // plus TempoEspera.
            agendamento.Add(new XAttribute("ProximaExecucao", ""));
            agendamento.Add(new XAttribute("UltimaExecucao", ""));

            var root = XElement.Load(XmlPath);

            root.Add(agendamento);
            root.Save(XmlPath);
        }

        private static bool IsIntegrated(string nome)
        {
            if (!File.Exists(XmlPath))
            {
                CreateXml();
            }

            bool isIntegrated;

            while (true)
            {
                try
                {
                    lock (thisLock)
                    {
                        var xmlDocument = XElement.Load(XmlPath);
                        // String Equals is ordinal and case-sensitive, and elements without a Nome
                        // attribute are skipped.
                        isIntegrated = xmlDocument.Elements().FirstOrDefault(x => x.Attribute("Nome") != null && x.Attribute("Nome").Value.Equals(nome)) != null;
                        break;
                    }
                }
                catch (Exception)
                {
                    // Any exception is treated as the file being busy; the loop ends only once a
                    // load succeeds, so this call can wait indefinitely.
                    _logger.Information($"[{nome}] - Arquivo XML está sendo usado por um outro processo. Aguarde...");

                    Thread.Sleep(2500);
                }
            }

            return isIntegrated;
        }

        public static DateTime GetTempoEspera(string nome)
        {
            if (!File.Exists(XmlPath))
            {
                CreateXml();
            }

            while (true)
            {
                try
                {
                    lock (thisLock)
                    {
                        var xmlDocument = XElement.Load(XmlPath);

                        var integracao = xmlDocument.Elements().FirstOrDefault(x => x.Attribute("Nome") != null && x.Attribute("Nome").Value.Equals(nome));

                        var proximaExecucao = integracao?.Attribute("ProximaExecucao")?.Value;

                        DateTime time;

                        if (string.IsNullOrEmpty(proximaExecucao))
                        {
                            time = DateTime.Now.AddMinutes(Convert.ToDouble(integracao?.Attribute("TempoEspera")?.Value));
                        }
                        else
                        {
                            // Parsed with the current culture; values written by
                            // UpdateTimeToExecution are in XML date format, which this parse
                            // accepts.
                            time = Convert.ToDateTime(proximaExecucao);
                        }

                        return time;
                    }
                }
                catch
                {
                    _logger.Information($"[{nome}] - Arquivo XML está sendo usado por um outro processo. Aguarde...");

                    Thread.Sleep(2500);
                }
            }
        }

        public static void UpdateLastExecution(string nome, DateTime ultimaExecucao)
        {
            if (!File.Exists(XmlPath))
            {
                CreateXml();
            }

            var sucess = false;

            while (!sucess)
            {
                try
                {
                    lock (thisLock)
                    {
                        var xmlDocument = XElement.Load(XmlPath);

                        // When no element matches, nothing is changed but the file is still saved.
                        xmlDocument.Elements().FirstOrDefault(x => x.Attribute("Nome") != null && x.Attribute("Nome").Value.Equals(nome))?.Attribute("UltimaExecucao")?.SetValue(ultimaExecucao);

                        xmlDocument.Save(XmlPath);

                        sucess = true;
                    }
                }
                catch (Exception)
                {
                    _logger.Information($"[{nome}] - Arquivo XML está sendo usado por um outro processo. Aguarde...");

                    Thread.Sleep(2500);
                }
            }

        }

        public static void UpdateTimeToExecution(string nome, DateTime dia)
        {
            if (!File.Exists(XmlPath))
            {
                CreateXml();
            }

            var sucess = false;

            while (!sucess)
            {
                try
                {
                    lock (thisLock)
                    {
                        var xmlDocument = XElement.Load(XmlPath);

                        // The DateTime is stored as XML round-trip text, which GetTempoEspera
                        // later reads back as the next run time.
                        xmlDocument.Elements().FirstOrDefault(x => x.Attribute("Nome") != null && x.Attribute("Nome").Value.Equals(nome))?.Attribute("ProximaExecucao")?.SetValue(dia);

                        xmlDocument.Save(XmlPath);
                        sucess = true;
                    }
                }
                catch (Exception)
                {
                    _logger.Information($"[{nome}] - Arquivo XML está sendo usado por um outro processo. Aguarde...");

                    Thread.Sleep(2500);
                }
            }
        }


    }
}
