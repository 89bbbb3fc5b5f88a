/*
 * Response wrapper whose Value list of untyped objects starts empty, not null.
 */
using System.Collections.Generic;

namespace Contracts.Models.NorneFen.NavApiCommands
{
    public class NavApiCommandResponseModel
    {
        public IEnumerable<object> Value { get; set; } = new List<object>();
    }
}
