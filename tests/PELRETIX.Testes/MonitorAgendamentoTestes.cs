using Comando;
using PELRETIX.Infraestrutura.Helpers;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using static PELRETIX.Testes.AmbienteTestes;

namespace PELRETIX.Testes
{
    public class MonitorAgendamentoTestes
    {
        /// <summary>
        /// The folder and file name are joined without a separator, so the configured folder must
        /// end with one.
        /// </summary>
        private static readonly string XmlPath = ConfigurationManager.AppSettings["xmlFolderPath"] + ConfigurationManager.AppSettings["xmlFileName"];

        private static Main NovoMain(bool rodarTodasThreads)
        {
            // Each test gets a fresh Main but shares the repository, service and logger built in
            // AmbienteTestes.
            return new Main(false, false, false, rodarTodasThreads, MuRepository, AgendamentoService, Logger);
        }

        [Fact]
        public void PartidaGravaNoXmlAProximaExecucaoDeCadaThread()
        {
            GravarDados(
                Agendamento(1, TipoServico.AtualizacaoPesquisaPreco, "00:00:00", "Diario"),
                Agendamento(2, TipoServico.AtualizacaoPesquisaPrecoNegociacao, "00:00:00", "Diario"),
                Agendamento(3, TipoServico.RemarcacaoPrecoVenda, "00:00:00", "Diario"));
            // Deleting the XML first makes the asserts read a file written by this StartUp rather
            // than a leftover from an earlier run.
            File.Delete(XmlPath);

            NovoMain(false).StartUp();

            var xml = XElement.Load(XmlPath);
            foreach (var thread in new[] { TipoServico.AtualizacaoPesquisaPreco, TipoServico.AtualizacaoPesquisaPrecoNegociacao, TipoServico.RemarcacaoPrecoVenda })
            {
                var integracao = xml.Elements().Single(e => (string)e.Attribute("Nome") == thread.ToString());
                // A daily time of 00:00:00 has already passed today, so the expected next run is
                // tomorrow at midnight.
                Assert.Equal(DateTime.Today.AddDays(1), (DateTime)integracao.Attribute("ProximaExecucao"));
                Assert.Equal(ConfigurationManager.AppSettings["defaultTime"], (string)integracao.Attribute("TempoEspera"));
            }
        }

        [Fact]
        public void RegrasDoAgendamentoDefinemAProximaExecucao()
        {
            // The arrays are indexed by DayOfWeek (Sunday = 0) and by Month - 1, which gives the
            // flag names the entries carry.
            string[] dias = { "Domingo", "Segunda", "Terca", "Quarta", "Quinta", "Sexta", "Sabado" };
            string[] meses = { "Janeiro", "Fevereiro", "Marco", "Abril", "Maio", "Junho", "Julho", "Agosto", "Setembro", "Outubro", "Novembro", "Dezembro" };
            var hoje = DateTime.Today;
            // The first day of the following month at midnight.
            var proximoMes = new DateTime(hoje.Year, hoje.Month, 1).AddMonths(1);

            // Only next month is flagged, with days 01 and 28, so the first match is day 1 of next
            // month at midnight.
            var mensalPorDia = Agendamento(1, TipoServico.AtualizacaoPesquisaPreco, "00:00:00", "Mensal", meses[proximoMes.Month - 1]);
            mensalPorDia["DiasMensal"] = "01,28";
            // The current month is flagged with ULTIMO at 23:59:59, so the expected value is one
            // second before proximoMes; for a 30-day month that is the 30th at 23:59:59.
            var mensalUltimoDia = Agendamento(1, TipoServico.AtualizacaoPesquisaPreco, "23:59:59", "Mensal", meses[hoje.Month - 1]);
            mensalUltimoDia["DiasMensal"] = "ULTIMO";

            // A weekly run on today's weekday at midnight has already passed, so the expected next
            // run is seven days from today.
            var casos = new[]
            {
                (Agendamento(1, TipoServico.AtualizacaoPesquisaPreco, "00:00:00", "Diario"), hoje.AddDays(1)),
                (Agendamento(1, TipoServico.AtualizacaoPesquisaPreco, "00:00:00", "Semanal", dias[(int)hoje.DayOfWeek]), hoje.AddDays(7)),
                (mensalPorDia, proximoMes),
                (mensalUltimoDia, proximoMes.AddSeconds(-1))
            };

            foreach (var (agendamento, esperado) in casos)
            {
                GravarDados(agendamento);
                NovoMain(false).StartUp();
                // Only the static date for the AtualizacaoPesquisaPreco thread is compared, so
                // every case uses that type and each StartUp overwrites the date.
                Assert.Equal(esperado, Main.dataProximaExecucaoAtualizarPesquisaPreco);
            }
        }

        [Fact]
        public void ThreadsChamamAApiQuandoChegaAHoraEParamNoShutDown()
        {
            // Every entry is set three seconds ahead, with whole seconds, so the threads started
            // below fire almost at once.
            var hora = DateTime.Now.AddSeconds(3).ToString("HH:mm:ss");
            GravarDados(
                Agendamento(1, TipoServico.AtualizacaoPesquisaPreco, hora, "Diario"),
                Agendamento(2, TipoServico.AtualizacaoPesquisaPrecoNegociacao, hora, "Diario"),
                Agendamento(3, TipoServico.RemarcacaoPrecoVenda, hora, "Diario"),
                Agendamento(4, TipoServico.ProcessarRemarcacaoPrecoVenda, hora, "Diario"),
                Agendamento(5, TipoServico.ProcessarRemarcacaoPrecoVenda, hora, "Diario"));
            // Clearing the registro file means the wait below sees only calls made in this run.
            File.Delete(ArquivoRegistros);
            var esperados = new[]
            {
                "GravarPesquisaPendente IdAgendamento=1 ",
                "GravarPesquisaPendente IdAgendamento=2 ",
                "RemarcarPrecoProduto IdAgendamento=4 ",
                "RemarcarPrecoProduto IdAgendamento=5 "
            };

            var main = NovoMain(true);
            main.StartUp();
            // Waits up to 40 seconds for all four lines; ShutDown runs even after a timeout, so
            // the threads do not keep calling during later tests.
            var chamou = SpinWait.SpinUntil(() => esperados.All(LerTexto(ArquivoRegistros).Contains), 40000);
            main.ShutDown();

            Assert.True(chamou, LerTexto(ArquivoRegistros));
            Assert.DoesNotContain("IdAgendamento=3 ", LerTexto(ArquivoRegistros));
        }

        [Fact]
        public void RespostaComErroDaApiVaiParaOLogEParaOElmahError()
        {
            GravarDados(Agendamento(2, TipoServico.AtualizacaoPesquisaPrecoNegociacao, "00:00:00", "Diario"));

            // The results follow the order of the files passed: index 0 is the info log and index
            // 1 is the registro file.
            var novo = TextoNovo(() => AgendamentoService.ProcessarAtualizacaoPesquisaPreco((int)TipoServico.AtualizacaoPesquisaPreco, DateTime.Now),
                ArquivoLog("logsInfoFolderPath"), ArquivoRegistros);

            Assert.Contains("Erro ao obter Agendamento Servico : Tipo de serviço não cadastrado: 1", novo[0]);
            Assert.Contains("ElmahError Id=", novo[1]);
            Assert.Contains("Message=Tipo de serviço não cadastrado: 1", novo[1]);
        }

        [Fact]
        public void TokenRecusadoLevaANovoLoginERecusaDoLoginVaiParaOLog()
        {
            GravarDados();
            AgendamentoService.ObterTokenApiMU();

            GravarDados("outra senha");
            var recusado = TextoNovo(() => AgendamentoService.ObterTokenApiMU(), ArquivoLog("logsErrorFolderPath"));
            Assert.Contains("Ocorreu um problema na autenticação da API PELRETIX. - Verifique Usuario e senha", recusado[0]);

            // Restoring the password lets the next login succeed, and that success is written to
            // the info log.
            GravarDados();
            var aceito = TextoNovo(() => AgendamentoService.ObterTokenApiMU(), ArquivoLog("logsInfoFolderPath"));
            Assert.Contains("Autenticação API PELRETIX efetuada com sucesso!", aceito[0]);
        }
    }
}
