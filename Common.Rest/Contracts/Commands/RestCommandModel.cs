/*
 * Stored record of a command: its type name, instance, submitter, dispatch time, error details and
 * title, with derived Hash, Description and Status values. GetCommandInstance turns a JObject
 * instance back into the type named by CommandType. Hash, Description and the typed getter
 * therefore all depend on CommandType being a name that Type.GetType can resolve.
 */
using System;
using Common.Cryptography;
using Common.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Contracts.Commands
{
    public class RestCommandModel : UniqueIdentityModel<int>
    {
        private string _hash;

        public string Hash
        {
            get
            {
                if (_hash == null)
                {
                    // With no stored hash, the value is recomputed from the command instance on
                    // every read and is not cached in _hash.
                    return GetCommandInstance().GetMD5Hash();
                }

                return _hash;
            }
            set
            {
                _hash = value;
            }
        }

        public string CommandType { get; set; }
        public object CommandInstance { get; set; }
        public string SubmittedByType { get; set; }
        public DateTime? DispatchedOn { get; set; }

        public string Error { get; set; }
        public int? ErrorCount { get; set; }

        public string Title { get; set; }

        public T GetCommandInstance<T>()
        {
            return (T)GetCommandInstance();
        }

        public object GetCommandInstance()
        {
            // A JObject, as left when JSON deserializes an object-typed property, is serialized
            // again and read back as the CommandType type; any other value is returned as it is.
            if (CommandInstance != null && CommandInstance is JObject)
            {
                var toJson = JsonConvert.SerializeObject(CommandInstance, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Serialize });
                return JsonConvert.DeserializeObject(toJson, Type.GetType(CommandType));
            }
            else
            {
                return CommandInstance;
            }
        }

        public string Description
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.Title))
                {
                    return this.Title;
                }
                else
                {
                    var type = Type.GetType(this.CommandType);
                    return type.Name;
                }
            }
        }

        public string Status
        {
            get
            {
                // Error takes precedence: a record with both an error and a DispatchedOn value
                // reports the error text, not "Dispatched".
                if (this.HasError)
                {
                    return this.Error;
                }

                if (this.IsDispatched)
                {
                    return "Dispatched";
                }

                return "Pending";
            }
        }

        public bool IsDispatched => DispatchedOn.HasValue;

        public DateTimeOffset? AttemptedDispatchedOn { get; set; }

        public bool HasError => !string.IsNullOrWhiteSpace(Error);

        public DateTime CreatedOn { get; set; } = DateTime.UtcNow;
    }
}
