/*
 * Declares the contract for a queue that takes buffers and posts them to a server, plus a callback
 * that receives the posting outcome.
 */
namespace FenbeRex.ZendaNex
{
    public delegate bool PostFinalizeOperationDelegate(object ReturnedRefData, bool bWasPostSuccess, object a_Sender);

    public interface IPostToServerMsgQ
    {
        bool Init();
        bool Start();
        bool Stop();
        bool FlipServerCommunicationSettings(ref CurrentServerRDSConf pReadHttpConf);
        bool CheckAndCopyNewHttpServerUrl();
        bool PostToServer(HwImplPostStructure pDequeuedObj);
        bool Enqueue(object pBuffer);
    }
}
