using System.Threading.Tasks;

namespace Common.Services
{
    // Maps schema to http operationParts
    public interface IRestOperationPartMapper
    {
        /// <summary>
        /// Gets the <see cref="RestOperationPart"/>.
        /// </summary>
        /// <param name="item">An instance or type.</param>
        /// <returns name="part">An instance of <see cref="RestOperationPart"/>.</returns>
        RestOperationPart GetOperationPart(object item);

        /// <summary>
        /// Gets the <see cref="RestOperationPart"/> from a task.
        /// </summary>
        /// <param name="item">An instance or type.</param>
        /// <returns name="part">An instance of <see cref="RestOperationPart"/>.</returns>
        Task<RestOperationPart> GetOperationPartAsync(object item);
    }
}
