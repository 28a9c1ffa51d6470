/*
 * Holds a buffer-size constant and a zlib compressor that uses ComponentAce's ZOutputStream to
 * compress a byte array at level 9 into memory. Compress returns false on a null input or on any
 * exception, and otherwise sets the output array.
 */
using ComponentAce.Compression.Libs.zlib;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentWorker.Network
{
    /// <summary>
    /// 
    /// </summary>
    public class InflateValues
    {
        /// <summary>
        /// The dec ompress buffer size
        /// </summary>
        public const Int32 DECRYPT_BUFFER_SIZE = 2048;
        
    }
    
    
    
    /// <summary>
    /// 
    /// </summary>
    public class ZlibCompression
    {
         /// <summary>
        /// Initializes a new instance of the <see cref="ZlibCompression"/> class.
        /// </summary>
        public ZlibCompression()
        {

        }

        #region public methods
        /// <summary>
        /// Compresses the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferOut">The buffer out.</param>
        /// <returns></returns>
        public bool Compress(ref Byte[] buffer, ref Byte[] bufferOut)
        {
            MemoryStream memoryStream = null;
            try
            {
                // A null input returns false before any stream is created, and bufferOut keeps its
                // previous value.
                if (null == buffer)
                {
                    string entry = string.Empty;
                    Log4cplus.ERROR_LogMessage(String.Format("Retrieved buffer=Null Object"));
                    return false;

                }
                using (memoryStream = new MemoryStream())
                {
                    // Level 9 asks zlib for its strongest compression.
                    using (ZOutputStream outZStream = new ZOutputStream(memoryStream, 9))
                    {
                        outZStream.Write(buffer, 0, buffer.Length);
                        outZStream.Flush();
                        // finish completes the zlib stream. ToArray is then called inside the
                        // using block, after finish but before the stream is disposed, so the
                        // copied bytes include the end of the compressed data.
                        outZStream.finish();
                        bufferOut = memoryStream.ToArray();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Inflate error Error Code {0},exception Description {1}", Marshal.GetLastWin32Error(), ex.Message));

                // On an exception bufferOut may keep its old value, since it is assigned only
                // after the stream has been finished.
                return false;
            }

        }

        #endregion
    }
}
