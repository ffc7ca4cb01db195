/*
 * Client for a remote HTTP API. It keeps one access token in a static field that every instance
 * shares and adds that token as a query parameter on each request. ObterTokenApiMU must run first,
 * and again whenever the token may have expired, because every other call reads _token.Token and
 * throws NullReferenceException while _token is null. Each call blocks on .Result, so a failed
 * request surfaces as an AggregateException that wraps the real error.
 */
using PELRETIX.Infraestrutura.Helpers;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using PELRETIX.Infraestrutura.Models;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace PELRETIX.Infraestrutura.Repositorios
{
    public class MURepository : IMURepository
    {
        /// <summary>
        /// Read once, when the type is initialised.
        /// </summary>
        private static readonly string _urlBase = ConfigurationManager.AppSettings["apiMU"];
        private static TokenDto _token;

        public ResponseMuDto<List<AgendamentoServicoContract>> ListarAgendamentoServico(int? IdTipoServico)
        {
            // A null IdTipoServico prints as an empty string, which sends IdTipoServico= with no
            // value.
            var result = JsonHttpClient
                .GetAsync<ResponseMuDto<List<AgendamentoServicoContract>>>(new Uri(_urlBase + "/agendamentoServico?token=" + _token.Token + "&IdTipoServico=" + IdTipoServico.ToString()),
                "application/json",
                null,
                null)
                .Result;

            return result;
        }


        public ResponseMuDto<bool> AtualizacaoPesquisaPreco(int idAgendamento)
        {
            var result = JsonHttpClient
                .PostAsync<object, ResponseMuDto<bool>>(new Uri(_urlBase + "preco/GravarPesquisaPendente?token=" + _token.Token + "&IdAgendamento=" + idAgendamento.ToString()),
                null,
                "application/json",
                null)
                .Result;

            return result;
        }

        /// <summary>
        /// Same request shape as AtualizacaoPesquisaPreco: an empty body, the agendamento id in the
        /// query string and a boolean result in the wrapper.
        /// </summary>
        public ResponseMuDto<bool> RemarcacaoPrecoVenda(int idAgendamento)
        {
            var result = JsonHttpClient
                .PostAsync<object, ResponseMuDto<bool>>(new Uri(_urlBase + "preco/RemarcarPrecoProduto?token=" + _token.Token + "&IdAgendamento=" + idAgendamento.ToString()),
                null,
                "application/json",
                null)
                .Result;

            return result;
        }

        /// <summary>
        /// Returns null until ObterTokenApiMU has succeeded, and again after an authentication that
        /// returned no token.
        /// </summary>
        public TokenDto GetToken()
        {
            return _token;
        }

        public ResponseMuDto<string> GravarDadosElmahError(ElmahErrorDto elmahError)
        {

            var result = JsonHttpClient
                  .PostAsync<object, ResponseMuDto<string>>(new Uri(_urlBase + "/ElmahError?token=" + _token.Token), JsonConvert.SerializeObject(elmahError), "application/json", null)
                  .Result;

            return result;

        }

        public void ObterTokenApiMU(ILogger _logger)
        {
            // Records whether there was no token on entry; the database name is fetched for the
            // log only in that case.
            var semToken = _token == null || _token.Token == null;

            var forcarAutenticacao = true;

            // An existing token is tested with a cheap call, and any exception from that call is
            // taken to mean the token no longer works, which forces a new login. For example, if a
            // token is present and the call succeeds, nothing else happens.
            if(_token != null && _token.Token != null)
            {
                forcarAutenticacao = false;
                try
                {
                    var banco = JsonHttpClient.GetAsync<string>(
                        new Uri(_urlBase + "comum/obterBancoDeDados?token=" + _token.Token),
                        "application/json",
                        null,
                        null)
                    .Result;
                }
                catch (Exception)
                {
                    forcarAutenticacao = true;
                }

            }

            if (forcarAutenticacao) {
                _logger.Information("Efetuando autenticação API PELRETIX. Aguarde...");

                dynamic credenciais = new System.Dynamic.ExpandoObject();
                credenciais.Usuario = ConfigurationManager.AppSettings["loginApiMU"];
                credenciais.Senha = ConfigurationManager.AppSettings["senhaApiMU"];

                _logger.Information("Usuario :" + credenciais.Usuario);
                Console.WriteLine("Usuario :"+ credenciais.Usuario);

                try
                {
                    _token = JsonHttpClient
                    .PostAsync<dynamic, TokenDto>(
                        new Uri(_urlBase + "seguranca/autenticar"),
                        credenciais)
                    .Result;
                }
                catch (Exception e)
                {
                    _logger.Information("[ERRO] Ocorreu um problema na autenticação da API PELRETIX. - " + e +"\n\n\n");
                    _logger.Error("Ocorreu um problema na autenticação da API PELRETIX. - " + e + "\n\n\n");
                    Console.WriteLine("[ERRO] Ocorreu um problema na autenticação da API PELRETIX. - " + e + "\n\n\n");
                    // The inner exception names the endpoint and the user but masks the password.
                    // The original error is only logged, not chained, and _token keeps its
                    // previous value.
                    throw new Exception("Ocorreu um problema na autenticação da API PELRETIX."
                        ,new Exception(string.Format("Endpoint: {0}{1} | Usuário: {2} | Senha: {3}",_urlBase,"seguranca/autenticar",credenciais.Usuario,"***"))
                    );
                }

                _logger.Information("token retornado -" + _token?.ToString());

                // A reply without a token is treated as bad credentials. _token is cleared so that
                // later calls, and the next ObterTokenApiMU, start from no token.
                if (_token == null || _token.Token == null)
                {
                    _logger.Information("[ERRO] Ocorreu um problema na autenticação da API PELRETIX. - Verifique Usuario e senha\n\n\n");
                    _logger.Error("Ocorreu um problema na autenticação da API PELRETIX. - Verifique Usuario e senha\n\n\n");
                    Console.WriteLine("[ERRO] Ocorreu um problema na autenticação da API PELRETIX. - Verifique Usuario e senha\n\n\n");
                    _token = null;
                    throw new Exception("Ocorreu um problema na autenticação da API PELRETIX."
                    , new Exception(string.Format("Endpoint: {0}{1} | Usuário: {2} | Senha: {3}", _urlBase, "seguranca/autenticar", credenciais.Usuario, "***"))
                    );
                }

                _logger.Information("Autenticação API PELRETIX efetuada com sucesso!");
                _logger.Information("Token: ***");
                _logger.Information("Data de expiração: " + _token.Expiracao.ToString());

                // Runs only after a first login with no token on entry; a re-login triggered by a
                // failed test call skips it. Failures here are swallowed because the name is only
                // logged.
                if (semToken)
                {
                    try
                    {
                        var banco = JsonHttpClient.GetAsync<string>(new Uri(_urlBase + "comum/obterBancoDeDados?token=" + _token.Token), "application/json",null,null)
                        .Result;

                        _logger.Information("Banco de dados Rest: "+banco);
                        Console.WriteLine("Banco de dados Rest: " + banco);
                    }
                    catch(Exception)
                    {

                    }
                }

            }
           

        }
    }
}
