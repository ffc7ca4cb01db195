/*
 * Contract for the scheduled price jobs; DefinirLogger has to be called first, because the other
 * three methods write to that logger.
 */
using PELRETIX.Infraestrutura.Models;
using PELRETIX.Infraestrutura.Modulos;
using System;

namespace PELRETIX.Negocio.Interfaces
{
    public interface IAgendamentoService
    {
        void ProcessarAtualizacaoPesquisaPreco(int idTipoServico, DateTime? dataProximaExecucao);
        void ProcessarRemarcacaoPrecoVenda(DateTime? dataProximaExecucao);
        void ObterTokenApiMU();
        void DefinirLogger(Serilog.ILogger log);
    }
}
