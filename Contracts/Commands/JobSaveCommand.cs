/*
 * Command that keys a job by string id and carries its status, a read flag, an offline flag and
 * its last update time.
 */
using System;
using Common.Data;
using Contracts.Enumerations;

namespace Contracts.Commands
{
    public class JobSaveCommand : IdentityModel<string>, IOffline  
    {
        public bool NotificationRead { get; set; }      
        public bool Offline { get; set; }    
        public JobStatus JobStatus { get; set; }
        public DateTimeOffset LastUpdated { get; set; } 
    }
}
