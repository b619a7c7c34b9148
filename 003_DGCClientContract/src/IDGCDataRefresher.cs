/*
 * Declares a data-refresh contract whose result pairs a success flag with an error message.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DGC.Client.Contract
{
    public interface IDGCDataRefresher
    {
        /// <summary>
        /// When the caller omits memberName, the compiler fills in the calling member's name.
        /// </summary>
        Task<(bool success, string errorMessage)> RefreshDataAsync(
            string country = default,
            CancellationToken cancelToken = default,
            [CallerMemberName] string memberName = default);

    }
}
