/*
 * Result envelope; ElmahErrorWriter reads Error only when HasError is true.
 */
namespace PELRETIX.Infraestrutura.Models
{
    public class ResponseMuDto<T>
    {
        public T Data { get; set; }
        public bool HasError { get; set; }
        public ErrorMuDto Error { get; set; }
    }
}
