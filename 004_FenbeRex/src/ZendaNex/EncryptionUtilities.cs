/*
 * Encrypts and decrypts strings with TripleDES and carries the encrypted result as Base64 text.
 * Each public call turns text into bytes with a chosen encoding, which is UTF-16 unless given. It
 * then asks BuildTripleDESCryptoServiceProvider for a provider keyed from the
 * m_szSysaAidEncryptionKey field, in ECB mode with PKCS7 padding, and runs a single
 * TransformFinalBlock. Errors are caught, logged and returned in an ErrorPacket rather than
 * thrown; the two-argument EncryptString reduces that packet to a Boolean. A round trip works only
 * when both sides use the same key field and the same encoding.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
namespace FenbeRex.ZendaNex
{
    using ErrorPacket = FenbeRex.ZendaNex.Error.Error;

    public class EncryptionUtilities
    {
       
        /// <summary>
        /// BuildTripleDESCryptoServiceProvider turns this string into the TripleDES key using its
        /// ASCII bytes. Text encrypted with one value can only be decrypted with that same value.
        /// TripleDES accepts only 16- or 24-byte keys, so a value of any other length makes every
        /// encrypt and decrypt call fail.
        /// </summary>
        private String m_szSysaAidEncryptionKey = "ENCRYPTION_KEY_HERE_24CH";
        
        /*
         * brief: This Function encrypts the string that passed to her 
         * params:
         * [IN] a_szStringToEncrypt - the string that need to be encrypted
         * [IN Ref Out]  a_szEncryptString - the Encrypted string
        */
        public Boolean EncryptString( String a_szStringToEncrypt, 
                                    ref String a_szEncryptString) 
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            ErrorPacket         l_pSendedErrorPacket = new ErrorPacket();

            // Uses UTF-16 (Encoding.Unicode), which is also what the two-argument DecryptString
            // uses, so the two round-trip. Only the Success flag reaches the caller; the
            // three-argument overload has already logged the error detail.
            l_pSendedErrorPacket = EncryptString(a_szStringToEncrypt, ref a_szEncryptString, Encoding.Unicode);
            
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pSendedErrorPacket.Success;
        }

        /// <summary>
        /// The path is text, then bytes via a_Encoding, then TripleDES ECB with PKCS7, then Base64.
        /// Example: "abc" in UTF-16 is 6 bytes, padded to one 8-byte block, which gives 12 Base64
        /// characters. "abcd" is exactly 8 bytes, so PKCS7 adds a whole extra block, giving 16
        /// bytes and 24 characters. a_szEncryptString is written only on success.
        /// </summary>
        public ErrorPacket EncryptString( String a_szStringToEncrypt, 
                                          ref String a_szEncryptString,
                                          Encoding a_Encoding )
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            ErrorPacket l_pSendedErrorPacket = new ErrorPacket();
            TripleDESCryptoServiceProvider l_pProvider = null;
            ICryptoTransform               l_pTransform = null;
            byte[] l_pResultData = null;
            byte[] l_pStringToEncrypt =  null;

            try{
                // A null input throws here and goes to the catch, leaving a_szEncryptString
                // untouched.
                l_pStringToEncrypt = a_Encoding.GetBytes(a_szStringToEncrypt);
                
                // A new provider is built on every call from the same field, so encryption and
                // decryption always agree on key, mode and padding.
                l_pSendedErrorPacket = BuildTripleDESCryptoServiceProvider(ref l_pProvider);
                if (l_pSendedErrorPacket.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to build triple des cryp to service provider"));
                }
                else
                {
                    // ECB uses no IV, so nothing besides the key has to be kept with the
                    // ciphertext for DecryptString to reverse it.
                    using (l_pTransform = l_pProvider.CreateEncryptor())
                    {
                        l_pResultData = l_pTransform.TransformFinalBlock(l_pStringToEncrypt, 0, l_pStringToEncrypt.Length);
                        a_szEncryptString = Convert.ToBase64String(l_pResultData); 
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_pSendedErrorPacket.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_pSendedErrorPacket.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pSendedErrorPacket;
        }

        public ErrorPacket DecryptString(String a_szStringToDecrypt,
                                         ref String a_szDecryptString)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            ErrorPacket         l_pSendedErrorPacket = new ErrorPacket();

            l_pSendedErrorPacket = DecryptString(a_szStringToDecrypt, ref a_szDecryptString, Encoding.Unicode);
            
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pSendedErrorPacket;
        }

        /// <summary>
        /// Reverses EncryptString: Base64 decode, decrypt and strip the PKCS7 padding, then decode
        /// with a_Encoding. Bad Base64 raises a FormatException. A wrong key or damaged data
        /// usually fails the padding check with a CryptographicException. Both are caught and
        /// returned in the packet, and a_szDecryptString is left unchanged. A mismatched encoding
        /// is not detected and simply yields garbled text.
        /// </summary>
        public ErrorPacket DecryptString(String a_szStringToDecrypt,
                                         ref String a_szDecryptString,
                                         System.Text.Encoding a_Encoding)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            ErrorPacket l_pSendedErrorPacket = new ErrorPacket();
            TripleDESCryptoServiceProvider l_pProvider = null;
            ICryptoTransform l_pTransform = null;
            byte[] l_pStringToDecrypt = null;
            byte[] l_pStringDecrypt = null;

            try
            {
                l_pStringToDecrypt = Convert.FromBase64String(a_szStringToDecrypt);
                l_pSendedErrorPacket = BuildTripleDESCryptoServiceProvider(ref l_pProvider);
                if ( l_pSendedErrorPacket.Success == false )
                {
                    Log4cplus.ERROR_LogMessage("Failed to build triple des cryp to service provider");
                }
                else
                {
                    using (l_pTransform = l_pProvider.CreateDecryptor())
                    {
                       l_pStringDecrypt = l_pTransform.TransformFinalBlock(l_pStringToDecrypt, 0, l_pStringToDecrypt.Length);
                       a_szDecryptString = a_Encoding.GetString(l_pStringDecrypt);
                    }
                }
            }
           catch (Exception l_Exception)
            {
                l_pSendedErrorPacket.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_pSendedErrorPacket.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pSendedErrorPacket;
        }
        /// <summary>
        /// Key is set before Mode and Padding, and the Key setter checks the key, so an unsuitable
        /// key throws here. That exception comes back as an error packet, and the ref provider may
        /// already be assigned at that point. Callers must therefore check Success before using the
        /// provider.
        /// </summary>
        protected ErrorPacket BuildTripleDESCryptoServiceProvider(ref TripleDESCryptoServiceProvider a_pTripleDESCryptoServiceProvider)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            ErrorPacket l_pSendedErrorPacket = new ErrorPacket();
            byte[] l_pKeyEncoded = null; 
            try
            {
                l_pKeyEncoded = System.Text.Encoding.ASCII.GetBytes(m_szSysaAidEncryptionKey);

                a_pTripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
                a_pTripleDESCryptoServiceProvider.Key = l_pKeyEncoded;
                a_pTripleDESCryptoServiceProvider.Mode = CipherMode.ECB;
                a_pTripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                
            }
            catch (Exception l_Exception)
            {
                l_pSendedErrorPacket.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_pSendedErrorPacket.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pSendedErrorPacket;
        }
    }
}
