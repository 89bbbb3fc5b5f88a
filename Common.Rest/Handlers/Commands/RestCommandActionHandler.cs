/*
 * Stores a RestCommandSaveCommand's instance as a RestCommandModel, treating instances with equal
 * MD5 hashes as the same command.
 */
using Common.Cryptography;
using Common.Commands;
using Common.Contracts.Commands;
using Common.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Handlers.Commands
{
    public class RestCommandActionHandler : ICommandHandlerAsync<RestCommandSaveCommand>
    {
        private readonly IRepository<RestCommandModel> _restCommandRepository;

        public RestCommandActionHandler(IRepository<RestCommandModel> restCommandRepository)
        {
            _restCommandRepository = restCommandRepository;
        }

        public async Task ExecuteAsync(RestCommandSaveCommand command)
        {
            // Loads the full list and hashes every stored instance on each call, so the cost grows
            // with the number of stored commands.
            var match = (await _restCommandRepository.GetListAsync()).FirstOrDefault(x => x.CommandInstance.GetMD5Hash() == command.CommandInstance.GetMD5Hash());
            if (match == null)
            {
                // The assembly-qualified type name is kept beside the instance.
                await _restCommandRepository.AddAsync(new RestCommandModel { CommandInstance = command.CommandInstance, CommandType = command.CommandInstance.GetType().AssemblyQualifiedName });
            }
            else
            {
                // For a known command only Error is updated, and the existing entity is handed
                // back to AddAsync.
                match.Error = command.Error;
                await _restCommandRepository.AddAsync(match);
            }
        }
    }
}
