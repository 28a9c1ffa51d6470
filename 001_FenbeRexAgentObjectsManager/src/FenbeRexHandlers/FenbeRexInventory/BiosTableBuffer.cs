/*
 * Parses one raw table buffer laid out as a type byte, a length byte, a 16-bit handle, a formatted
 * area of that length, and then a run of null-terminated ASCII strings. The constructor reads the
 * header and, if bytes follow the formatted area, calls BuildTableStrings to split them into a
 * list. Callers then read fields by offset with GetByteValue, GetWordValue, GetIntgerValue and
 * GetByteArray. GetStringValue turns a byte at an offset into a 1-based string number and looks it
 * up in that list, raising MissingStringValues when the lookup fails.
 */
using FenbeRex.ZendaNex.UnmanagedInterface;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    public class BiosTableBuffer
    {
        /// <summary>
        /// Table buffer from WMI
        /// </summary>
        protected Byte[] m_pTableBuffer;
        /// <summary>
        /// Header byte 0; read only by the constructor.
        /// </summary>
        private Byte m_oTableType;
        /// <summary>
        /// Header byte 1: the size of the formatted area, which is also where the string section
        /// starts.
        /// </summary>
        private Byte m_oTableFormattedLength;
        private Int16 m_Handle;
        /// <summary>
        /// Strings in buffer order, so string number n is at list index n - 1.
        /// </summary>
        private List<string> m_oStringsValues;
        /// <summary>
        /// Set to true by GetStringValue when a requested string value is missing.
        /// </summary>
        protected Boolean m_bMissingStringValues;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public BiosTableBuffer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_pTableBuffer = null;
            m_oTableType = 0;
            m_oTableFormattedLength = 0;
            m_Handle = 0;
            m_oStringsValues = null;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="a_pTableBuffer"></param>
        public BiosTableBuffer(Byte[] a_pTableBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // The buffer is stored as given and read in place by every getter.
            m_pTableBuffer = a_pTableBuffer;
            m_oTableType = m_pTableBuffer[0];
            m_oTableFormattedLength = m_pTableBuffer[1];
            // Reads bytes 2 and 3, so the buffer needs at least four bytes or BitConverter throws
            // here.
            m_Handle = BitConverter.ToInt16(m_pTableBuffer, 2);

            m_oStringsValues = new List<String>();
            // With no bytes after the formatted area, the list stays empty and every string lookup
            // reports a missing value.
            if (m_oTableFormattedLength < m_pTableBuffer.Length)
            {
                BuildTableStrings();
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Collect the string values that follow the formatted part of the table
        /// </summary>
        /// <returns></returns>
        protected Boolean BuildTableStrings()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean bRetVal = true;
            // The loop index i counts from the start of the string section, not from the start of
            // the buffer.
            Int32 nTableBufferSize = m_pTableBuffer.Length - m_oTableFormattedLength;
            int nDelta = 0;
            int nStartCounter = 0;

            for (int i = 0; i < nTableBufferSize; i++)
            {
                // Remembers where the current string begins; the inner loop then moves i onto its
                // terminating zero.
                nStartCounter = i;

                while (m_pTableBuffer[m_oTableFormattedLength + i] != 0 && i < nTableBufferSize)
                    i++;

                if (m_pTableBuffer[m_oTableFormattedLength + i] == 0)
                {
                    // The length excludes the terminator, so an empty string (a lone zero) gives
                    // delta 0 and adds "".
                    nDelta = i - nStartCounter;
                    // The bytes are converted from ASCII to UTF-16 and decoded, and any byte above
                    // 0x7F comes out as '?'.
                    String tmpString = Encoding.Unicode.GetString(Encoding.Convert(Encoding.ASCII, Encoding.Unicode, m_pTableBuffer, m_oTableFormattedLength + nStartCounter, nDelta));
                    Log4cplus.DEBUG_LogMessage(String.Format("Add String Value to Table {0}", tmpString));
                    m_oStringsValues.Add(tmpString);
                }

                // A zero followed by another zero ends the section. Otherwise the for loop's i++
                // steps past the terminator to the next string.
                if (m_pTableBuffer[m_oTableFormattedLength + i] == 0 && m_pTableBuffer[m_oTableFormattedLength + i + 1] == 0)
                    break;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Number of String Values 
        /// </summary>
        public Int32 GetStringValuesCount
        {
            get { return m_oStringsValues.Count; }
        }

        /// <summary>
        /// Get Single Byte Value from buffer
        /// </summary>
        /// <param name="Offset"></param>
        /// <returns></returns>
        public Byte GetByteValue(Byte Offset)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Byte ReturnedValue = 0;
            // An offset past the end is logged and yields 0, which callers cannot tell apart from
            // a stored zero.
            if (m_pTableBuffer.Length <= Offset)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error The Offset of the string value are invalid  {0}", Offset));
            }
            else
            {
                ReturnedValue = m_pTableBuffer[Offset];
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return ReturnedValue;
        }
        
        /// <summary>
        /// Get From Offset Int16 as its says
        /// </summary>
        /// <param name="Offset"></param>
        /// <returns></returns>
        public Int16 GetWordValue(Byte Offset)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Int16 RetVal = 0;
            try
            {
                // Reads two bytes at Offset in machine byte order. If fewer than two bytes remain,
                // BitConverter throws, and the catch below returns 0.
                RetVal = BitConverter.ToInt16(m_pTableBuffer, Offset);
            }
            catch (Exception Exc)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred System Error{0}, System Description {1}", Marshal.GetLastWin32Error(), Exc.Message));
                RetVal = 0;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return RetVal;

        }

        /// <summary>
        /// Get From Offset UInt32 value
        /// </summary>
        /// <param name="Offset"></param>
        /// <returns></returns>
        public UInt32 GetIntgerValue(Byte Offset)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            UInt32 ReturnValue = 0;
            try
            {
                // Reads four bytes at Offset, so an offset within three bytes of the end throws
                // and falls through to 0.
                ReturnValue = BitConverter.ToUInt32(m_pTableBuffer, Offset);
            }
            catch (Exception Exc)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception happend, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Exc.Message));
                ReturnValue = 0;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return ReturnValue;

        }

        /// <summary>
        /// Get String Value by offset
        /// </summary>
        /// <param name="Offset"></param>
        /// <returns></returns>
        public String GetStringValue(Byte Offset)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            String ReturnValue = String.Empty;

            try
            {
                if (m_pTableBuffer.Length <= Offset)
                {
                    Log4cplus.DEBUG_LogMessage(String.Format("Error: The Offset of the string value are invalid  {0}", Offset));
                    ReturnValue = String.Empty;
                    // The flag is only ever set to true, never cleared, so it reports whether any
                    // lookup on this object has failed.
                    m_bMissingStringValues = true;
                }
                else
                {
                    int iIndex = m_pTableBuffer[Offset];
                    // Converts the 1-based string number to a list index, so a stored 0 becomes
                    // -1.
                    iIndex--;

                    //Value Found but out of index
                    if (iIndex >= m_oStringsValues.Count && iIndex >= 0)
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("No Value found in offset {0}", Offset));
                        ReturnValue = String.Empty;
                        m_bMissingStringValues = true;
                    }
                    //Value Found Index is positive : Vaid Value in case if its 0 which is negitive its not a valid value 
                    //Index out of range either raesons return null or empty data 
                    else if (iIndex < 0)
                    {
                        Log4cplus.DEBUG_LogMessage(String.Format("Error: The msbios is Invalid  No string value found in the offsert {0}", Offset));
                        ReturnValue = String.Empty;
                        m_bMissingStringValues = true;

                    }
                    else
                    {

                        ReturnValue = m_oStringsValues[iIndex];
                        // Surrounding whitespace is removed from the returned value, but the
                        // stored list entry is left unchanged.
                        ReturnValue = ReturnValue.Trim();
                    }
                }


            }
            catch (Exception Exc)
            {
                // Any exception gives an empty result without setting the missing flag.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), Exc.Message));
                ReturnValue = String.Empty;
            }

            Log4cplus.DEBUG_LogMessage(String.Format("The Value in offset {0} : {1}", Offset, ReturnValue));
            Log4cplus.DEBUG_LogMessage("Leave");

            return ReturnValue;
        }

        /// <summary>
        /// The function gets the binary data as a array from index and length 
        /// </summary>
        /// <param name="a_StartIndex"></param>
        /// <param name="a_Length"></param>
        /// <returns></returns>
        public Byte[] GetByteArray(int a_StartIndex, int a_Length)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Byte[] pReturnData = null;
            if (a_StartIndex >= m_pTableBuffer.Length)
            {
                Log4cplus.ERROR_LogMessage("Error Can not copy Binary data index out of range");
            }
            else if (a_StartIndex + a_Length >= m_pTableBuffer.Length)
            {
                Log4cplus.ERROR_LogMessage("Error Can not copy Binary data index out of range");
            }
            else
            {
                pReturnData = new byte[a_Length];
                Array.Copy(m_pTableBuffer, a_StartIndex, pReturnData, 0, a_Length);
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return pReturnData;
        }

        /// <summary>
        /// True once any GetStringValue call has hit a bad offset, a zero string number, or a
        /// number beyond the collected strings.
        /// </summary>
        public Boolean MissingStringValues
        {
            get { return m_bMissingStringValues; }
        }

    }
}
