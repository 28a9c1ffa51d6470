using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.Heplers
{
    /// <summary>
    /// String checks and conversions. A control character here is one XML 1.0 does not allow:
    /// below U+0020 except tab, line feed and carriage return.
    /// </summary>
    public static class StringManipulation
    {
        private static bool IsControlChar(char a_Char)
        {
            return a_Char < '\u0020' && a_Char != '\t' && a_Char != '\n' && a_Char != '\r';
        }

        public static Error.Error IsStringIncludeControlChars(string a_szString, ref bool a_bIncludeControlChars)
        {
            Error.Error l_Error = new Error.Error();

            a_bIncludeControlChars = false;
            if (a_szString != null)
            {
                foreach (char l_Char in a_szString)
                {
                    if (IsControlChar(l_Char))
                    {
                        a_bIncludeControlChars = true;
                        break;
                    }
                }
            }

            return l_Error;
        }

        /// <summary>
        /// Removes the control characters from a_szString; a_bControlCharFound tells whether any
        /// was removed. A null string stays null.
        /// </summary>
        public static Error.Error VerifyStringNotIncludeControlChars(ref string a_szString, ref bool a_bControlCharFound)
        {
            Error.Error l_Error = new Error.Error();
            StringBuilder l_Clean = null;

            a_bControlCharFound = false;
            try
            {
                if (a_szString != null)
                {
                    l_Clean = new StringBuilder(a_szString.Length);
                    foreach (char l_Char in a_szString)
                    {
                        if (IsControlChar(l_Char))
                        {
                            a_bControlCharFound = true;
                        }
                        else
                        {
                            l_Clean.Append(l_Char);
                        }
                    }

                    if (a_bControlCharFound)
                    {
                        a_szString = l_Clean.ToString();
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Cleans the string field a_Field of a_Object in place.
        /// </summary>
        public static Error.Error CheckForStringControlCharacters<T>(FieldInfo a_Field, T a_Object)
        {
            Error.Error l_Error = new Error.Error();
            string l_szValue = null;
            bool l_bControlCharFound = false;

            try
            {
                l_szValue = (string)a_Field.GetValue(a_Object);
                l_Error = VerifyStringNotIncludeControlChars(ref l_szValue, ref l_bControlCharFound);
                if (l_Error.Success && l_bControlCharFound)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Control characters removed from {0}.{1}", a_Object.GetType(), a_Field.Name));
                    a_Field.SetValue(a_Object, l_szValue);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Cleans every entry of a_Strings in place; the type and field names are for the log.
        /// </summary>
        public static Error.Error CheckForStringControlCharactersUsingStringArray(string[] a_Strings, string a_szTypeName, string a_szFieldName)
        {
            Error.Error l_Error = new Error.Error();
            bool l_bControlCharFound = false;

            if (a_Strings == null)
            {
                return l_Error;
            }

            for (int i = 0; i < a_Strings.Length && l_Error.Success; i++)
            {
                l_Error = VerifyStringNotIncludeControlChars(ref a_Strings[i], ref l_bControlCharFound);
                if (l_bControlCharFound)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Control characters removed from {0}.{1}[{2}]", a_szTypeName, a_szFieldName, i));
                }
            }

            return l_Error;
        }

        /// <summary>
        /// Turns a printf-style template into a .NET one: each occurrence of any of a_Patterns
        /// ("%s", "%X", "{0}"...) becomes the next placeholder {0}, {1}, ... in order of appearance;
        /// where patterns overlap the longest wins ("%0:s" before "%0"). a_iConversionCount is the
        /// number of placeholders written. Other text, braces included, is copied as it is.
        /// </summary>
        public static Error.Error ConvertMsgAnsiToNetStrings(ref string a_szInput, ref string a_szOutput, string[] a_Patterns, ref int a_iConversionCount)
        {
            Error.Error l_Error = new Error.Error();
            StringBuilder l_Output = null;
            int l_iIndex = 0;
            int l_iCount = 0;

            try
            {
                if (a_szInput == null || a_Patterns == null)
                {
                    l_Error.SetError(0, "The message or the pattern list to convert is null");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    return l_Error;
                }

                l_Output = new StringBuilder(a_szInput.Length + 8);
                while (l_iIndex < a_szInput.Length)
                {
                    string l_szMatch = null;
                    foreach (string l_szPattern in a_Patterns)
                    {
                        if (!string.IsNullOrEmpty(l_szPattern) &&
                            string.CompareOrdinal(a_szInput, l_iIndex, l_szPattern, 0, l_szPattern.Length) == 0 &&
                            (l_szMatch == null || l_szPattern.Length > l_szMatch.Length))
                        {
                            l_szMatch = l_szPattern;
                        }
                    }

                    if (l_szMatch == null)
                    {
                        l_Output.Append(a_szInput[l_iIndex]);
                        l_iIndex++;
                    }
                    else
                    {
                        l_Output.Append('{').Append(l_iCount.ToString(CultureInfo.InvariantCulture)).Append('}');
                        l_iCount++;
                        l_iIndex += l_szMatch.Length;
                    }
                }

                a_szOutput = l_Output.ToString();
                a_iConversionCount = l_iCount;
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Parses comma separated hexadecimal byte values ("a1,0b,ff") into bytes.
        /// </summary>
        public static Error.Error ConvertStringToHexBytes(string a_szHexString, ref byte[] a_Bytes)
        {
            Error.Error l_Error = new Error.Error();
            List<byte> l_Bytes = new List<byte>();

            try
            {
                foreach (string l_szToken in a_szHexString.Split(','))
                {
                    l_Bytes.Add(byte.Parse(l_szToken.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                }

                a_Bytes = l_Bytes.ToArray();
            }
            catch (Exception l_Exception)
            {
                a_Bytes = null;
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }
    }
}
