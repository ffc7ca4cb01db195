/*
 * Error payload whose message is logged when a response reports a failure.
 */
namespace PELRETIX.Infraestrutura.Models
{
    public class ErrorMuDto
    {
        public string UserMessage { get; set; }
    }
}
