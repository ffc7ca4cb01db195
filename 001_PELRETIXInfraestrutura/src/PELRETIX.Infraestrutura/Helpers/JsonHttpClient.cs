/*
 * Sends GET and POST requests and deserializes the JSON responses with Newtonsoft.Json. Both
 * public methods build a request and hand it to EnviarAsync. EnviarAsync sets the Accept and
 * Authorization headers, sends the request through the static HttpClient, and throws on any
 * non-success status.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace PELRETIX.Infraestrutura.Helpers
{
    public static class JsonHttpClient
    {
        /// <summary>
        /// Reused across all calls so that connections are pooled rather than opened for each
        /// request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public static Task<T> GetAsync<T>(Uri uri, string mediaType, AuthenticationHeaderValue autorizacao, IDictionary<string, string> cabecalhos)
        {
            var requisicao = new HttpRequestMessage(HttpMethod.Get, uri);
            // A null header dictionary is treated as empty. Headers.Add throws on names it
            // rejects, before anything is sent.
            foreach (var cabecalho in cabecalhos ?? new Dictionary<string, string>())
            {
                requisicao.Headers.Add(cabecalho.Key, cabecalho.Value);
            }
            return EnviarAsync<T>(requisicao, mediaType, autorizacao);
        }

        public static Task<TOut> PostAsync<TIn, TOut>(Uri uri, TIn conteudo, string mediaType = "application/json", AuthenticationHeaderValue autorizacao = null)
        {
            // A string argument is sent as-is, so JSON that is already serialized is not quoted a
            // second time.
            var json = conteudo as string ?? JsonConvert.SerializeObject(conteudo);
            var requisicao = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(json, Encoding.UTF8, mediaType)
            };
            return EnviarAsync<TOut>(requisicao, mediaType, autorizacao);
        }

        private static async Task<T> EnviarAsync<T>(HttpRequestMessage requisicao, string mediaType, AuthenticationHeaderValue autorizacao)
        {
            // mediaType is both the Accept value and, for POST, the content type of the body.
            requisicao.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
            requisicao.Headers.Authorization = autorizacao;

            using (var resposta = await _httpClient.SendAsync(requisicao).ConfigureAwait(false))
            {
                // A non-2xx status throws HttpRequestException before the body is read.
                resposta.EnsureSuccessStatusCode();
                var json = await resposta.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
    }
}
