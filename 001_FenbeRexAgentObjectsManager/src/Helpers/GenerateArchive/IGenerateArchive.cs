using System.Collections.Generic;
using System.IO;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs;

namespace FenbeRex.AgentObjectsManager.Helpers.GenerateArchive
{
    /// <summary>
    /// Internal contract for writing several folders into one zip archive on a caller-supplied
    /// stream.
    /// </summary>
    interface IGenerateArchive
    {
        /// <summary>
        /// zip the list of given paths to the buffer
        /// </summary>
        /// <param name="a_szTargetList">the list of paths to zip</param>
        /// <param name="l_Stream">the output stream of zipped path</param>
        Error ZipFoldresIntoBuffer(List<ZipFolderInformation> a_szTargetList, Stream l_Stream);
    }
}
