/*
 * Records an exception through the MU repository and logs the outcome with Serilog. The repository
 * and logger live in static fields that SetInterfaces sets once and every later call shares.
 * SetInterfaces must therefore run before GravarElmahError, because both fields are read there
 * with no null check. A failure while recording is logged rather than rethrown, so the caller's
 * own error handling goes on.
 */
using AutoMapper;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using PELRETIX.Infraestrutura.Models;
using Serilog;
using System;

namespace PELRETIX.Infraestrutura.Helpers
{
    public static class ElmahErrorWriter
    {
        private static IMURepository _muRepository;
        private static ILogger _logger;

        public static void SetInterfaces(IMapper mapper, IMURepository muRepository, ILogger logger)
        {
            _muRepository = muRepository;
            _logger = logger;
        }

        public static void GravarElmahError(Exception exception)
        {
            try
            {
                var elmahError = new ElmahErrorDto
                {
                    Host = Environment.MachineName,
                    Type = exception.GetType().FullName,
                    Source = exception.Source,
                    Message = exception.Message,
                    Detail = exception.ToString(),
                    TimeUtc = DateTime.UtcNow
                };

                // A reported error and a thrown exception both end in an Error log entry. Only a
                // success logs Information, with the string the repository returned.
                var resposta = _muRepository.GravarDadosElmahError(elmahError);
                if (resposta.HasError)
                {
                    _logger.Error("ElmahError não gravado: " + resposta.Error.UserMessage);
                    return;
                }
                _logger.Information("ElmahError gravado: " + resposta.Data);
            }
            catch (Exception e)
            {
                _logger.Error("ElmahError não gravado: " + e.Message + " - erro original: " + exception.Message);
            }
        }
    }
}
