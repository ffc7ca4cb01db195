/*
 * Holds the mapper and repository shared by derived services, plus a replaceable Serilog logger.
 * LogInfo and LogError write to that logger and echo to the console, so SetLogger must run before
 * either is used.
 */
using AutoMapper;
using PELRETIX.Infraestrutura.Interfaces.IRepositorios;
using Serilog.Core;
using System;

namespace PELRETIX.Negocio.Classes
{
    public class BaseService
    {
        protected readonly IMapper _mapper;
        protected readonly IMURepository _muRepository;
        private Logger _logger;

        public BaseService(
            IMapper mapper, 
            IMURepository muRepository)
        {
            _mapper = mapper;
            _muRepository = muRepository;
        }

        /// <summary>
        /// Plain assignment; an earlier logger is dropped without being disposed.
        /// </summary>
        protected void SetLogger(Logger logger)
        {
            _logger = logger;
        }
        
        protected void LogInfo(string mensagem)
        {
            _logger.Information(mensagem);
            Console.WriteLine(mensagem);
        }

        protected void LogError(string mensagem)
        {
            _logger.Error(mensagem);
            Console.WriteLine(mensagem);
        }
    }
}
