/*
 * Error record that ElmahErrorWriter builds from an exception, with the machine name and a UTC
 * timestamp.
 */
using System;

namespace PELRETIX.Infraestrutura.Models
{
    public class ElmahErrorDto
    {
        public string Host { get; set; }
        public string Type { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }
        public DateTime TimeUtc { get; set; }
    }
}
