using System;
using System.Linq;
using System.Text;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.ZendaNex.TransactionFileHelper
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
	/// This struct contains setup parameters for transaction file 
	/// </summary>
    public struct TransactionFileCommand
    {
        public enum eActionType
        {
			DownloadFile = 0,
			UploadFile = 1,
			eDownloadEmbeddedServices = 2,
		}

		public enum eEmbeddedServicePlatformType
		{
			win32 = 0,
			win64 = 1,
			EMBEDDED_SERVICE_PLATFORM_TYPE_UNKNOWN = 2,
			eVIDEO_ENCODER = 3,
		}

		#region Field Declaration
		public string FileName;		//If UploadFile: This is file path to be uploaded. If DownloadFile: This is the actual file name on the server
		public string TargetPath;	//If UploadFile: This will hold the LT path. If DownloadFile: This is the file path to be downloaded to
		public int DownloadFileRetries;	//How many times to do retries
		public int DownloadFileTimeOut;	//In case there is time out until the connection is established, if there are retries, this will hold the wait time until next try
		public bool UseFlippingMechanism;	//TRUE: Will apply the flipping mechanism once the download fails
		public eActionType ActionType;		//This parameter will decide which type of TransferFile to execute
		public NetworkParameters FenbeRexServerNetworkParameters;	//Will hold the communication parameters with the FenbeRex server
		public NetworkParameters FenbeRexRdsNetworkParameters;	//Will hold the communication parameters with the external Rds server
		public UploadProgressDelegate ProgressChangedEvent;		//Report upload progress method pointer
		public string UploadUrlParameters;	//This will hold the upload url path  to be used instead of the default one
		public EmbeddedServiceInformation m_EmbeddedServiceData;
		public string m_AccountId;
		public eEmbeddedServicePlatformType EmbeddedServicePlatformType;
		#endregion
		/// <summary>
		/// Logs all transfer settings as one INFO entry. It returns failure only if building that
		/// entry throws; a failed connection-parameter section only adds a warning.
		/// </summary>
		public Error PrintDownloadParametersLogInformation()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error rErrorDescriptor = new Error();
			StringBuilder rMessageBuilder = null;
			string szMessage = null;
			string szCommunicationParametersInformation = null;

			try
			{
				rMessageBuilder = new StringBuilder();

				rMessageBuilder.AppendLine("Info: Transaction parameters:");

				// Enum ToString() gives the member name, e.g. "UploadFile", not its number 1.
				szMessage = string.Format("\tTransaction type {0}", ActionType.ToString());
				rMessageBuilder.AppendLine(szMessage);

				szMessage = string.Format("\tFile Name: {0}", FileName);
				rMessageBuilder.AppendLine(szMessage);

				szMessage = string.Format("\tTarget path: {0}", TargetPath);
				rMessageBuilder.AppendLine(szMessage);

				szMessage = string.Format("\tTotal retries: {0}", DownloadFileRetries);
				rMessageBuilder.AppendLine(szMessage);

				szMessage = string.Format("\tTime out: {0}", DownloadFileTimeOut);
				rMessageBuilder.AppendLine(szMessage);

				szMessage = string.Format("\tUse Flipping mechanism: {0}", UseFlippingMechanism);
				rMessageBuilder.AppendLine(szMessage);

				// The upload URL line is left out when the value is null or empty.
				if (!string.IsNullOrEmpty(UploadUrlParameters))
				{
					szMessage = string.Format("\tupload url parameters: {0}", UploadUrlParameters);
					rMessageBuilder.AppendLine(szMessage);
				}

				// The embedded service line is written only when that data is set.
				if (m_EmbeddedServiceData != null)
				{
					szMessage = string.Format("\tDownload Embedded Service {0} version {1}, Platform Type {2}",
						m_EmbeddedServiceData.Name, m_EmbeddedServiceData.EmbeddedServiceVersion,
						EmbeddedServicePlatformType.ToString());
					rMessageBuilder.AppendLine(szMessage);
				}

				//Build FenbeRex server communication parameters information
				rErrorDescriptor = BuildCommunicationParametersLogInformation(FenbeRexServerNetworkParameters, ref szCommunicationParametersInformation);
				if (!rErrorDescriptor.Success)
				{
					Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to build FenbeRex server communication parameters log information"));
					// Clear the buffer on failure so the section prints "No ... parameters"
					// instead of partial text.
					szCommunicationParametersInformation = string.Empty;

					// Reset so a formatting failure here is not returned as the method's result.
					rErrorDescriptor.Reset();
				}

				szMessage = string.Format("\tFenbeRex server communication parameters:");
				if (string.IsNullOrEmpty(szCommunicationParametersInformation))
				{
					szMessage += string.Format(" No FenbeRex server communication parameters");
					// Append adds no line break, so when this section is empty the Rds section
					// continues on the same line.
					rMessageBuilder.Append(szMessage);
				}
				else
				{
					// The section text already ends with a line break from AppendLine.
					szMessage += "\n" + szCommunicationParametersInformation;
					rMessageBuilder.Append(szMessage);
				}

				//Build the RDS server communication parameters information
				rErrorDescriptor = BuildCommunicationParametersLogInformation(FenbeRexRdsNetworkParameters, ref szCommunicationParametersInformation);
				if (!rErrorDescriptor.Success)
				{
					Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to build FenbeRex Rds communication parameters log information"));
					szCommunicationParametersInformation = string.Empty;

					rErrorDescriptor.Reset();
				}

				szMessage = string.Format("\tFenbeRex Rds communication parameters:");
				if (string.IsNullOrEmpty(szCommunicationParametersInformation))
				{
					szMessage += string.Format(" No FenbeRex Rds communication parameters");
					rMessageBuilder.Append(szMessage);
				}
				else
				{
					szMessage += "\n" + szCommunicationParametersInformation;
					rMessageBuilder.Append(szMessage);
				}

				Log4cplus.INFO_LogMessage(rMessageBuilder.ToString());
			}
			catch (Exception ex)
			{
				rErrorDescriptor.SetError(ex);
				Log4cplus.ERROR_LogMessage(rErrorDescriptor.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return rErrorDescriptor;
		}

		/// <summary>
		/// Writes URL and proxy lines for one endpoint into a_szInformationBuffer. The buffer is
		/// set only when no exception occurs, and is left unchanged otherwise.
		/// </summary>
		public Error BuildCommunicationParametersLogInformation(NetworkParameters a_pNetworkParameters, ref string a_szInformationBuffer)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error rErrorDescriptor = new Error();
			StringBuilder rMessageBuilder = null;
			string szMessage = null;
			try
			{
				rMessageBuilder = new StringBuilder();

				// Without a URL nothing is written, not even proxy details, and the buffer becomes
				// an empty string.
				if (!string.IsNullOrEmpty(a_pNetworkParameters.URL))
				{
					szMessage = string.Format("\t\tURL: {0}", a_pNetworkParameters.URL);
					rMessageBuilder.AppendLine(szMessage);

					// The proxy is logged only when it has both an address and a non-zero port. An
					// address with port 0 is treated as no proxy.
					if (!string.IsNullOrEmpty(a_pNetworkParameters.ProxyAddress) &&
						a_pNetworkParameters.ProxyPort != 0)
					{
						szMessage = string.Format("\t\tProxy address: {0}", a_pNetworkParameters.ProxyAddress);
						rMessageBuilder.AppendLine(szMessage);

						szMessage = string.Format("\t\tProxy prot: {0}", a_pNetworkParameters.ProxyPort);
						rMessageBuilder.AppendLine(szMessage);

						// Only the proxy user name is written; no proxy password is ever logged.
						if (!string.IsNullOrEmpty(a_pNetworkParameters.ProxyUserName))
						{
							szMessage = string.Format("\t\tProxy user name: {0}", a_pNetworkParameters.ProxyUserName);
							rMessageBuilder.AppendLine(szMessage);
						}
					}
				}

				a_szInformationBuffer = rMessageBuilder.ToString();
			}
			catch (Exception ex)
			{
				rErrorDescriptor.SetError(ex);
				Log4cplus.ERROR_LogMessage(rErrorDescriptor.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return rErrorDescriptor;
		}
	}

    /// <summary>
    /// The embedded service an eDownloadEmbeddedServices transaction asks the server for.
    /// </summary>
    public class EmbeddedServiceInformation
    {
        public string Name;
        public string EmbeddedServiceVersion;
    }
}
