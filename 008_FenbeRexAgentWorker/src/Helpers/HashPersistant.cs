/*
 * Compares and stores hashes of objects through the shared AgentHashPersistent singleton, which
 * computes hashes and holds the last report-sessions hash. CheckIfHashChanged hashes an object and
 * compares it with that stored hash. SaveHashPersistant hashes an object, writes the hash into the
 * caller's ref string and flushes the singleton. An empty hash string means hashing failed or
 * there was nothing to hash. Answers come back through ref parameters, while the bool return
 * reports whether the check or save itself succeeded.
 */
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;

namespace FenbeRex.AgentWorker.Helpers
{
    public class HashPersistant
    {
        public HashPersistant()
        {
            
        }

        /// <summary>
        /// bBufferWasChanged is only ever set to false here, never to true, so the caller must set
        /// it to true beforehand for a difference to show; a differing hash leaves it untouched.
        /// CalculatedHashCodeStr receives the computed hash whether or not it matches.
        /// </summary>
        public bool CheckIfHashChanged(object pReportSessionMessage, ref bool bBufferWasChanged, ref string CalculatedHashCodeStr)
        {
            bool bOpertionResult = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                HashPersistant pHashPersistant = new HashPersistant();
                AgentHashPersistent AgentHashPer = CSingleton<AgentHashPersistent>.CreateInstance();
                
                CalculatedHashCodeStr = AgentHashPer.GetHashFromObject(pReportSessionMessage);
                // An empty hash means hashing failed; this is logged and reported as unchanged,
                // yet the method still returns true.
                if (CalculatedHashCodeStr == string.Empty)
                {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in GetHashFromObject"));
                        bBufferWasChanged = false;
                }
                else if (CalculatedHashCodeStr == AgentHashPer.m_szReportSessionsHash)
                {
                    //content was not changed since last post.
                    bBufferWasChanged = false;
                }
            }
            catch(Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                             System.Runtime.InteropServices.Marshal.GetLastWin32Error(), errEx.Message));
                bOpertionResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bOpertionResult;
        }
        
        /// <summary>
        /// Hashes a null object and sets bBufferEmpty from whether that hash is empty, so the
        /// answer depends on how GetHashFromObject treats null and not on any stored entry.
        /// </summary>
        public bool CheckIfEntryIsEmpty(ref bool bBufferEmpty)
        {
            bool bOpertionResult = true;
            AgentHashPersistent pAgentHashPersistentSingleton = null;
            object pSessionToPostObjNull = null;
 	        string CalculatedHashCodeStr = string.Empty;

            // Starts as true, so if an exception occurs the caller sees an empty buffer along with
            // a false return.
            bBufferEmpty = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                //-----------------------------------//
                // Try to serilize it to see if it indeed empty session message
                //-----------------------------------//
                
                pAgentHashPersistentSingleton = CSingleton<AgentHashPersistent>.CreateInstance();
                string retByteArraySize = pAgentHashPersistentSingleton.GetHashFromObject(pSessionToPostObjNull);
                if (retByteArraySize == string.Empty)
                {
                    bBufferEmpty = true;
                }
                else
                {
                    bBufferEmpty = false;
                }

            }
            catch (Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                                            errEx.Message));
                bOpertionResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bOpertionResult;
        }

        /// <summary>
        /// HashPersistanttoChange is overwritten only when the hash is non-empty. It is set before
        /// FlushHash, so a failed flush still leaves the new hash in the caller's string while
        /// returning false.
        /// </summary>
        public bool SaveHashPersistant(object pMsgtoHash, ref string HashPersistanttoChange)
        {

            bool bOpertionResult = true;
            string CalculatedHashCodeStr = string.Empty;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                AgentHashPersistent pAgentHashPersistent = CSingleton<AgentHashPersistent>.CreateInstance();
                
                CalculatedHashCodeStr = pAgentHashPersistent.GetHashFromObject(pMsgtoHash);

                if (CalculatedHashCodeStr == string.Empty)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in GetHashFromObject"));
                    bOpertionResult = false;
                }
                else
                {
                    HashPersistanttoChange = CalculatedHashCodeStr;

                    //-----------------------------------//
                    // flush persistent
                    //-----------------------------------//

                    bOpertionResult = pAgentHashPersistent.FlushHash();
                    if (!bOpertionResult)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FlushHash"));
                    }
                }

            }
            catch(Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                             System.Runtime.InteropServices.Marshal.GetLastWin32Error(), errEx.Message));
                bOpertionResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bOpertionResult;
        }
    
    }
}
