/*
 * Pairs an authentication token string with the moment it expires.
 */
using System;

namespace PELRETIX.Infraestrutura.Models
{
    public class TokenDto
    {
        public string Token { get; set; }
        public DateTime Expiracao { get; set; }
    }
}
