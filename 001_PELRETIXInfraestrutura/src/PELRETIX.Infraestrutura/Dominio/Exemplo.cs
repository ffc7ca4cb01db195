/*
 * A plain entity with an integer key and a name, mapped through Contexto.
 */
namespace PELRETIX.Dominio
{
    public class Exemplo
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
