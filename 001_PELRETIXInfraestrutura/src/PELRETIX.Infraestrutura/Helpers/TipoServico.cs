/*
 * Service kinds with explicit codes 1 through 5, so zero names no member.
 */
namespace PELRETIX.Infraestrutura.Helpers
{
    public enum TipoServico
    {
        AtualizacaoPesquisaPreco = 1,
        AtualizacaoPesquisaPrecoNegociacao = 2,
        RemarcacaoPrecoVenda = 3,
        ProcessarAtualizacaoPesquisaPreco = 4,
        ProcessarRemarcacaoPrecoVenda = 5
    }
}
