// Substituto da API REST PELRETIX (apiMU), que não está disponível fora da rede PELRETIX.
// Servidor HTTP pequeno, só em 127.0.0.1, que responde às chamadas que o MURepository faz,
// calculando cada resposta a partir do arquivo de dados (lido a cada requisição) e da requisição.
// O que ele grava (pesquisas pendentes, remarcações, erros do ElmahError) sai uma linha por registro
// na saída padrão e no arquivo de registros.
// Uso: mono ApiMU.exe <porta> <arquivoDados> <arquivoRegistros>
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ApiMU
{
    public class Program
    {
        private static readonly Dictionary<string, (string Credenciais, DateTime Expiracao)> _tokens = new Dictionary<string, (string, DateTime)>();
        private static string _arquivoDados;
        private static string _arquivoRegistros;

        public static void Main(string[] args)
        {
            _arquivoDados = args[1];
            _arquivoRegistros = args[2];

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("API PELRETIX (substituta) em http://127.0.0.1:" + args[0] + "/ - dados: " + _arquivoDados);

            while (true)
            {
                var contexto = listener.GetContext();
                var status = 200;
                object corpo;
                try
                {
                    corpo = Responder(contexto.Request, ref status);
                }
                catch (Exception e)
                {
                    status = 500;
                    corpo = e.Message;
                }

                try
                {
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo));
                    contexto.Response.StatusCode = status;
                    contexto.Response.ContentType = "application/json";
                    contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    contexto.Response.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Resposta não enviada: " + e.Message);
                }
            }
        }

        private static object Responder(HttpListenerRequest requisicao, ref int status)
        {
            var dados = JObject.Parse(File.ReadAllText(_arquivoDados));
            var credenciais = dados["Usuario"] + "\n" + dados["Senha"];
            var caminho = requisicao.Url.AbsolutePath.Trim('/').ToLowerInvariant();

            if (caminho == "seguranca/autenticar")
            {
                var login = JObject.Parse(LerCorpo(requisicao));
                if (login["Usuario"] + "\n" + login["Senha"] != credenciais)
                {
                    return new { Token = (string)null };
                }
                var novoToken = Guid.NewGuid().ToString("N");
                _tokens[novoToken] = (credenciais, DateTime.Now.AddHours(8));
                return new { Token = novoToken, Expiracao = _tokens[novoToken].Expiracao };
            }

            var token = requisicao.QueryString["token"] ?? "";
            if (!_tokens.TryGetValue(token, out var sessao) || sessao.Credenciais != credenciais || sessao.Expiracao < DateTime.Now)
            {
                status = 401;
                return "Token inválido ou expirado";
            }

            switch (caminho)
            {
                case "comum/obterbancodedados":
                    return dados["BancoDeDados"];
                case "agendamentoservico":
                    var idTipoServico = requisicao.QueryString["IdTipoServico"];
                    var agendamentos = dados["Agendamentos"][idTipoServico ?? ""];
                    if (agendamentos == null)
                    {
                        return Erro("Tipo de serviço não cadastrado: " + idTipoServico);
                    }
                    return new { Data = agendamentos, HasError = false };
                case "preco/gravarpesquisapendente":
                    return Gravar(dados, "GravarPesquisaPendente", requisicao.QueryString["IdAgendamento"]);
                case "preco/remarcarprecoproduto":
                    return Gravar(dados, "RemarcarPrecoProduto", requisicao.QueryString["IdAgendamento"]);
                case "elmaherror":
                    var erro = JObject.Parse(LerCorpo(requisicao));
                    var id = Guid.NewGuid().ToString();
                    Registrar("ElmahError Id=" + id + " Type=" + erro["Type"] + " Message=" + erro["Message"]);
                    return new { Data = id, HasError = false };
            }

            status = 404;
            return "Caminho desconhecido: " + caminho;
        }

        private static object Gravar(JObject dados, string acao, string idAgendamento)
        {
            var agendamento = ((JObject)dados["Agendamentos"]).PropertyValues().SelectMany(a => a)
                .FirstOrDefault(a => (string)a["Id"] == idAgendamento);
            if (agendamento == null)
            {
                return Erro("Agendamento não encontrado: " + idAgendamento);
            }
            Registrar(acao + " IdAgendamento=" + idAgendamento + " IdTipoServico=" + agendamento["IdTipoServico"]);
            return new { Data = true, HasError = false };
        }

        private static object Erro(string mensagem)
        {
            return new { HasError = true, Error = new { UserMessage = mensagem } };
        }

        private static string LerCorpo(HttpListenerRequest requisicao)
        {
            using (var leitor = new StreamReader(requisicao.InputStream, Encoding.UTF8))
            {
                return leitor.ReadToEnd();
            }
        }

        private static void Registrar(string registro)
        {
            var linha = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + registro;
            Console.WriteLine(linha);
            File.AppendAllText(_arquivoRegistros, linha + Environment.NewLine);
        }
    }
}
