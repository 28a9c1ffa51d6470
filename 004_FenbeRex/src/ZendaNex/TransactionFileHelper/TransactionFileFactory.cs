namespace FenbeRex.ZendaNex.TransactionFileHelper
{
    /// <summary>
    /// Hands out the transaction file manager (download, upload, embedded-service download).
    /// Callers reach the factory through CSingleton.
    /// </summary>
    public class TransactionFileFactory
    {
        public ITransactionFileInterface CreateInstance()
        {
            return new TransactionFileHelper();
        }
    }
}
