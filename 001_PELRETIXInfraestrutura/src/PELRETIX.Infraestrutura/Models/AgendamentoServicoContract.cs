/*
 * Schedule record for one service, as returned by ListarAgendamentoServico. Each weekday and each
 * month is a separate int rather than a bool. Hora and DiasMensal are strings, so the code that
 * reads them decides what their values mean.
 */
namespace PELRETIX.Infraestrutura.Models
{
    public class AgendamentoServicoContract
    {
        public int Id { get; set; }
        /// <summary>
        /// A plain int, so a TipoServico value needs a cast before it is compared with this field.
        /// </summary>
        public int IdTipoServico { get; set; }
        public string Hora { get; set; }
        public int Diario { get; set; }
        public int Semanal { get; set; }
        public int Mensal { get; set; }
        public int Domingo { get; set; }
        public int Segunda { get; set; }
        public int Terca { get; set; }
        public int Quarta { get; set; }
        public int Quinta { get; set; }
        public int Sexta { get; set; }
        public int Sabado { get; set; }
        public string DiasMensal { get; set; }
        public int Janeiro { get; set; }
        public int Fevereiro { get; set; }
        public int Marco { get; set; }
        public int Abril { get; set; }
        public int Maio { get; set; }
        public int Junho { get; set; }
        public int Julho { get; set; }
        public int Agosto { get; set; }
        public int Setembro { get; set; }
        public int Outubro { get; set; }
        public int Novembro { get; set; }
        public int Dezembro { get; set; }
    }
}
