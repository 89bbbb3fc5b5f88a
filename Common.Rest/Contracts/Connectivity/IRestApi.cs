/*
 * Describes a REST API by name, base URI, online flag and configuration, and resolves an object to
 * a RestOperation.
 */
using System;
using System.Threading.Tasks;
using Common.Services;

namespace Common.Contracts.Connectivity
{
    public interface IRestApi
    {
        string Name { get; }

        Uri BaseUri { get; }

        bool IsOnline { get; }

        RestApiConfiguration Configuration { get; }

        Task<RestOperation> ResolveOperationAsync(object obj);
    }
}
