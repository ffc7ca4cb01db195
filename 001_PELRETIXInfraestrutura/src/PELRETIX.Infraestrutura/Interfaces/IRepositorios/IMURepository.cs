/*
 * Operations against the MU service: listing schedules, starting price jobs by schedule id,
 * getting tokens, and recording errors.
 */
using PELRETIX.Infraestrutura.Models;
using Serilog;
using System.Collections.Generic;

namespace PELRETIX.Infraestrutura.Interfaces.IRepositorios
{
    public interface IMURepository
    {
        ResponseMuDto<List<AgendamentoServicoContract>> ListarAgendamentoServico(int? IdTipoServico);
        ResponseMuDto<bool> AtualizacaoPesquisaPreco(int idAgendamento);
        ResponseMuDto<bool> RemarcacaoPrecoVenda(int idAgendamento);
        TokenDto GetToken();
        ResponseMuDto<string> GravarDadosElmahError(ElmahErrorDto elmahError);
        /// <summary>
        /// Takes its logger as an argument on each call, unlike the other members.
        /// </summary>
        void ObterTokenApiMU(ILogger _logger);
    }
}
