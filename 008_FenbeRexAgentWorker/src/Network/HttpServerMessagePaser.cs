using System;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.ZendaNex.UnmanagedInterface;
namespace FenbeRex.AgentWorker.Network
{
    /// <summary>
    /// 
    /// </summary>
    public class HttpServerMessagePaser
    {


        /// <summary>
        /// Delimiter sets for the server command text; each is used as a whole string, not as a
        /// character set, except the two old single-character ones.
        /// </summary>
        string m_MachineIdStr;
        string[] m_AccntMachineDelimiter;
        /// <summary>
        /// "\r\n" is listed before "\r" and "\n" so a Windows line ending splits once instead of
        /// leaving an empty entry.
        /// </summary>
        string[] m_LineDelimiter = { "\r\n", "\r", "\n" };
        string m_LineDelimiterCR = "\r\n";
        string[] m_FenbeRexLineDelimiter = new string[] { "FenbeRex111Delimiter" };
        string[] m_MajorDelimiter = new string[] { "9VITAMIN9NIMATIV9" };
        string[] m_InnerDelimiter = new string[] { "1VITAMIN1NIMATIV1" };
        string[] m_SimpleDelimiter = new string[] { string.Format(";") };
        char[] m_OldMajorDelimiter = new char[] { ':' };
        char[] m_OldInnerDelimiter = new char[] { ';' };
        FenbeRex.BelveRex.DictionaryGuard<string, string> m_DictionaryGuard;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpServerMessagePaser"/> class.
        /// </summary>
        public HttpServerMessagePaser()
        {
            // The account and sender ID are read once at construction; changes to login
            // information later are not reflected.
            loginInformationType pLoginInfo = CSingleton<MessageFunctions>.CreateInstance().LoginInformationType;
            // Example: account "A" and sender "7" give the single delimiter "A_7,".
            m_AccntMachineDelimiter = new[] { string.Format("{0}_{1},", pLoginInfo.account, pLoginInfo.SenderID) };
        }

        /// <summary>
        /// Parses the server cl add to dic guard.
        /// </summary>
        /// <param name="pCommandText">The p command text.</param>
        /// <param name="StringSeparator">The string separator.</param>
        /// <param name="pResult">The p result.</param>
        /// <param name="None">The none.</param>
        /// <returns></returns>
        public bool ParseServerClAddToDicGuard(ref string pCommandText, string[] StringSeparator, ref string[] pResult, System.StringSplitOptions None = StringSplitOptions.None)
        {
            // With the default None option, adjacent or trailing delimiters yield empty entries;
            // for example "a;;b" split on ";" gives "a", "", "b".
            bool bRes = true;
            if (null == StringSeparator)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Wrong StringSeparator parameter\r\n"));
                return false;
            }
            pResult = pCommandText.Split(StringSeparator, None);
            return bRes;
        }

        /// <summary>
        /// Parses the server cl add to dic guard.
        /// </summary>
        /// <param name="pCommandText">The p command text.</param>
        /// <param name="delimiters">The delimiters.</param>
        /// <param name="pResult">The p result.</param>
        /// <returns></returns>
        public bool ParseServerClAddToDicGuard(ref string pCommandText, char[] delimiters, ref string[] pResult)
        {
            // Returns true once the split has been done.
            bool bRes = true;
            if (null == delimiters)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Wrong delimiters parameter\r\n"));
            }
            // A null delimiter array splits on white space here, and empty entries are dropped, so
            // "a::b" on ':' gives "a", "b".
            pResult = pCommandText.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            return bRes;
        }
        /// <summary>
        /// Parses the server cl add to dic guard.
        /// </summary>
        /// <param name="pCommandText">The p command text.</param>
        /// <param name="StringSeparator">The string separator.</param>
        /// <returns></returns>
        public bool ParseServerClAddToDicGuard(string pCommandText, string[] StringSeparator)
        {
            // Adds at most one key: the first separator found at the very start of the trimmed
            // text whose key is not already in the guard.
            int iLastIndex = 0;
            bool bFound = true;
            for (int i = 0; (true == bFound) && (i < StringSeparator.Length); i++)
            {
                string sTmpSeparator = StringSeparator[i];
                if ((sTmpSeparator.Length - iLastIndex) >= 0)
                {
                    int arry_match_index = -1;
                    try
                    {
                        pCommandText = pCommandText.Trim();
                        // Matching ignores case, so "KEY" at the start also matches the separator
                        // "key".
                        arry_match_index = pCommandText.IndexOf(sTmpSeparator, iLastIndex, StringComparison.CurrentCultureIgnoreCase);
                        if (-1 == arry_match_index)
                        {
                            continue;
                        }
                        // Separators found anywhere but position 0 are skipped, so only a prefix
                        // match counts.
                        if (arry_match_index != 0)
                        {
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from IndexOf, such as a start index past the end of the text,
                        // just move on to the next separator.
                        ex.ToString();
                        continue;

                    }

                    string sValue = null;
                    int iKey = sTmpSeparator.Length;

                    // Value is everything after the prefix; example: "name=x" with separator
                    // "name=" gives 6 - 5 = 1, so the value is "x".
                    int iSubstrLen = pCommandText.Length - (arry_match_index + iKey);

                    // When the text is exactly the separator the value stays null.
                    if (iSubstrLen > 0)
                    {
                        sValue = pCommandText.Substring(arry_match_index + iKey, iSubstrLen);
                    }
                    // Checks the guard through the property but adds through the field; both refer
                    // to the same object, which must be set before this method is called.
                    if (false == DictionaryGuard.ContainsKey(sTmpSeparator))
                    {
                        m_DictionaryGuard.Add(sTmpSeparator, sValue);
                        bFound = false;
                        break;
                    }
                    // A separator already present as a key leaves bFound true, so the loop tries
                    // the next separator.
                    iLastIndex = arry_match_index;
                }
            }
            return true;
        }
        /// <summary>
        /// Gets or sets the dictionary guard.
        /// </summary>
        /// <value>
        /// The dictionary guard.
        /// </value>
        public FenbeRex.BelveRex.DictionaryGuard<string, string> DictionaryGuard
        {
            get { return m_DictionaryGuard; }
            set { m_DictionaryGuard = value; }
        }
        /// <summary>
        /// Gets or sets the old inner delimiter.
        /// </summary>
        /// <value>
        /// The old inner delimiter.
        /// </value>
        public char[] OldInnerDelimiter
        {
            get { return m_OldInnerDelimiter; }
            set { m_OldInnerDelimiter = value; }
        }
        /// <summary>
        /// Gets or sets the old major delimiter.
        /// </summary>
        /// <value>
        /// The old major delimiter.
        /// </value>
        public char[] OldMajorDelimiter
        {
            get { return m_OldMajorDelimiter; }
            set { m_OldMajorDelimiter = value; }
        }

        /// <summary>
        /// Gets or sets the inner delimiter.
        /// </summary>
        /// <value>
        /// The inner delimiter.
        /// </value>
        public string[] InnerDelimiter
        {
            get { return m_InnerDelimiter; }
            set { m_InnerDelimiter = value; }
        }
        /// <summary>
        /// Gets or sets the major delimiter.
        /// </summary>
        /// <value>
        /// The major delimiter.
        /// </value>
        public string[] MajorDelimiter
        {
            get { return m_MajorDelimiter; }
            set { m_MajorDelimiter = value; }
        }
        /// <summary>
        /// Gets or sets the accnt machine delimiter.
        /// </summary>
        /// <value>
        /// The accnt machine delimiter.
        /// </value>
        public string[] AccntMachineDelimiter
        {
            get { return m_AccntMachineDelimiter; }
            set { m_AccntMachineDelimiter = value; }
        }
        /// <summary>
        /// Gets or sets the machine id STR.
        /// </summary>
        /// <value>
        /// The machine id STR.
        /// </value>
        public string MachineIdStr
        {
            get { return m_MachineIdStr; }
            set { m_MachineIdStr = value; }

        }
        /// <summary>
        /// Gets or sets the line delimiter.
        /// </summary>
        /// <value>
        /// The line delimiter.
        /// </value>
        public string[] LineDelimiter
        {
            get { return m_LineDelimiter; }
            set { m_LineDelimiter = value; }
        }
        /// <summary>
        /// Gets or sets the simple delimiter.
        /// </summary>
        /// <value>
        /// The simple delimiter.
        /// </value>
        public string[] SimpleDelimiter
        {
            get { return m_SimpleDelimiter; }
            set { m_SimpleDelimiter = value; }
        }
        /// <summary>
        /// Gets or sets the fenberex line delimiter.
        /// </summary>
        /// <value>
        /// The fenberex line delimiter.
        /// </value>
        public string[] FenbeRexLineDelimiter
        {
            get { return m_FenbeRexLineDelimiter; }
            set { m_FenbeRexLineDelimiter = value; }
        }
        /// <summary>
        /// Gets or sets the line delimiter cr.
        /// </summary>
        /// <value>
        /// The line delimiter cr.
        /// </value>
        public string LineDelimiterCR
        {
            get { return m_LineDelimiterCR; }
            set { m_LineDelimiterCR = value; }
        }

    }
}
