using System.Threading;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.ZendaNex.TransactionFileHelper
{
    /// <summary>
    /// Runs transaction-file work for one command until done or until a_StopEvent is signalled.
    /// </summary>
    public interface ITransactionFileInterface
    {
        /// <summary>
        /// Transactions the file manager.
        /// </summary>
        /// <param name="a_StopEvent">The stop event.</param>
        /// <param name="a_TransactionFileCommand">The a_ transaction file command.</param>
        Error.Error TransactionFileManager(AutoResetEvent a_StopEvent, TransactionFileCommand a_TransactionFileCommand);
    }

    /// <summary>
    /// Upload progress delegate.
    /// </summary>
    /// <param name="l_ProgressPercent"></param>
    public delegate void UploadProgressDelegate(double l_ProgressPercent);
}
