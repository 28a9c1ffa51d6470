/*
 * Plain get/set data classes with lower-case property names. PasswordServiceMainJsonObject is the
 * top-level object: it holds the user identity, an array of SecurityQuestion, a Settings object, a
 * RestPasswordScheme under policy, a token, a new password and a result message. Every property
 * maps directly to its field except actionMessage, whose setter passes the value through
 * ManagedToolLib.BreakLinesInString. PairValue is a standalone key/value holder that none of the
 * other classes reference.
 */
using System;
using FenbeRex.BelveRex;

namespace FenbeRex.ZendaNex.PasswordServicesWizard.Communication
{
    public class PairValue
    {
       
        protected string m_Key;
        public string key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
        protected string m_Value;
        public string value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        /// <summary>
        /// An explicit parameterless constructor, so a serializer can create the object and then
        /// set key and value.
        /// </summary>
        public PairValue() { }
               
    }

    public class Settings
    {
        private int m_itemporaryPasswordValidity;
        public int temporaryPasswordValidity
        {
            get { return m_itemporaryPasswordValidity; }
            set { m_itemporaryPasswordValidity = value; }
        }


        private string m_resetPasswordMethod;
        public string resetPasswordMethod
        {
            get { return m_resetPasswordMethod; }
            set { m_resetPasswordMethod = value; }
        }

    }

    /// <summary>
    /// Password policy values: the complexity flag, minimum length and history length, which
    /// default to false, 0 and 0 when absent.
    /// </summary>
    public class RestPasswordScheme
    {
        protected bool m_bPasswordComplexityEnabled;

        
        public bool complexity
        {
            get { return m_bPasswordComplexityEnabled; }
            set { m_bPasswordComplexityEnabled = value; }
        }

        protected int m_MinimumPasswordLength;
        public int minLength
        {
            get { return m_MinimumPasswordLength; }
            set { m_MinimumPasswordLength = value; }
        }

        protected int m_HistoryLength;
        public int historyLength
        {
            get { return m_HistoryLength; }
            set { m_HistoryLength = value; }
        }
    }

    public class SecurityQuestion
    {
        private int m_QuestionID;
        public int id
        {
            get { return m_QuestionID; }
            set { m_QuestionID = value; }
        }
        private string m_Question;
        public string question
        {
            get { return m_Question; }
            set { m_Question = value; }
        }

        private string m_Answer;
        public string answer
        {
            get { return m_Answer; }
            set { m_Answer = value; }
        }
    }

    public class PasswordServiceMainJsonObject
    {
        protected string m_UserName;

        public string userName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        protected string m_DomainName;
        public string domainName
        {
            get { return m_DomainName; }
            set { m_DomainName = value; }
        }

        protected int m_UserRefID;
        public int userRefId
        {
            get { return m_UserRefID; }
            set { m_UserRefID = value; }
        }

        protected string m_UserID;
        public string userId
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }


        /// <summary>
        /// Null until assigned; nothing here creates an empty array.
        /// </summary>
        protected SecurityQuestion[] m_pSecurityQuestion;
        public SecurityQuestion[] userSecurityQuestionsList
        {
            get { return m_pSecurityQuestion; }
            set { m_pSecurityQuestion = value; }
        }

        /// <summary>
        /// Has no property of its own name; it is read and written only through actionMessage.
        /// </summary>
        protected string m_PasswordServiceResult;
        
        protected bool m_EnableCaptcha;
        public bool enableCaptcha
        {
            get { return m_EnableCaptcha; }
            set { m_EnableCaptcha = value; }
        }
        public string actionMessage
        {
            get { return m_PasswordServiceResult; }
             // The value is not stored directly; the field receives whatever BreakLinesInString
             // writes through its ref argument, so the getter returns that processed text.
             set { ManagedToolLib.BreakLinesInString(value, ref m_PasswordServiceResult); }

        }

        protected Settings m_pSettings;
        public Settings settings
        {
            get { return m_pSettings; }
            set { m_pSettings = value; }
        }


        protected String m_Token;
        public String token
        {
            get { return m_Token; }
            set { m_Token = value; }
        }


        protected RestPasswordScheme m_pRestPasswordScheme;
        public RestPasswordScheme policy
        {
            get { return m_pRestPasswordScheme; }
            set { m_pRestPasswordScheme = value; }
        }

        /// <summary>
        /// Held as a plain string with no processing, unlike actionMessage.
        /// </summary>
        protected String m_NewPassword;
        public String newPassword
        {
            get { return m_NewPassword; }
            set { m_NewPassword = value; }
        }

    }
}
