/*
 * Wraps an untyped command object together with its id, owning job id and two Type values; every
 * property is set in the constructor except FromNav, which defaults to false.
 */
using System;

namespace Contracts.Command
{
    public class GenericUpdateJobStepDetailCommand
    {
        public GenericUpdateJobStepDetailCommand(string id, Type type, Type domainType, object command, string jobId) 
        {
            Type = type;
            Id = id;
            DomainType = domainType;
            Command = command;
            JobId = jobId;
        }
        
        public string Id { get; set; }
        public string JobId { get; set; }
        public Type Type { get; set; }
        public Type DomainType { get; set; }  
        public object Command { get; set; }
        public bool FromNav { get; set; }
    }
}
