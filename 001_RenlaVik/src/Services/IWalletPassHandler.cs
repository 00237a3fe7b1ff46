/*
 * Declares wallet-pass operations: a library availability check, an async add returning a
 * WalletStatus, and a synchronous bool removal keyed by pass URL.
 */
using System.Threading.Tasks;
using RenlaVik.Settings;

namespace RenlaVik.Services
{
    public interface IWalletPassHandler
    {
        bool IsPassLibraryAvailable();
        Task<WalletStatus> AddPassAsync(string pkPassUrl);
        bool RemovePassAsync(string pkPassUrl);
    }
}
