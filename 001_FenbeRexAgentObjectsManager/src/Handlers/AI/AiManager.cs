/*
 * Collects Windows event logs on request, packs them into a zip file and hands that file to the
 * owning handler for upload. Each AiDto queued through EnqueueTask reaches AiTaskCallback through
 * the SchedulerTasks instance set up in the constructor. The callback exports one .evtx file per
 * selected log type into a folder under the temp directory, removes that folder's LocaleMetaData
 * subfolder, zips the folder into a file in the temp root, and sends the DTO with event
 * SAHW_SEND_TO_AI. After the upload, PostCallback deletes the zip and the whole temp folder.
 * BuildQuery and SerializeObject turn the requested levels and hour span into the XML query text
 * the exporter takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Xml;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.AgentObjectsManager.Helpers.GenerateArchive;
using FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs;
using FenbeRex.ZendaNex.SystemCallFactory;

namespace FenbeRex.AgentObjectsManager.Handlers.AI
{
    public class AiManager
    {
        #region Constants

        private const string FOLDER_NAME = "FenbeRexAiLogs";

        #endregion

        #region Properties

        /// <summary>
        /// The export, metadata removal, archiving and cleanup steps all share this folder, for
        /// example &lt;temp&gt;\FenbeRexAiLogs; the path is rebuilt from GetTempPath on every read.
        /// </summary>
        private string PathToAiFile
        {
            get
            {
                return System.IO.Path.Combine(System.IO.Path.GetTempPath(), FOLDER_NAME);
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Delivers each queued AiDto to AiTaskCallback; Start and Stop below pass straight through
        /// to it.
        /// </summary>
        private SchedulerTasks<AiDto> m_SchedulerTasks = null;
        /// <summary>
        /// The owning handler, used to send the finished DTO onward and to post activity-log
        /// messages.
        /// </summary>
        protected Handler m_Handler = null;

        #endregion

        #region Constructor/Destructor

        public AiManager(Handler a_Handler)
        {
            m_SchedulerTasks = new SchedulerTasks<AiDto>();
            m_Handler = a_Handler;
            // The callback is registered here in the constructor, before Start can be called on
            // this instance.
            m_SchedulerTasks.Init(AiTaskCallback);
        }

        #endregion

        #region Public Methods

        public void Start()
        {
            m_SchedulerTasks.Start();
        }
        public void Stop()
        {
            m_SchedulerTasks.Stop();
        }
        public void EnqueueTask(AiDto a_AiDto)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_SchedulerTasks.Enqueue(a_AiDto);
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs one collection task, and the order of steps matters. The zip name is stored on the
        /// DTO first so it travels with it. Event logs are exported next, then LocaleMetaData is
        /// removed so it is not archived, then the folder is zipped, and only then is PostCallback
        /// attached and the DTO sent. A failed export or archive returns early, so nothing is sent
        /// and the temp files stay in place.
        /// </summary>
        protected Error AiTaskCallback(AiDto a_TaskID, AutoResetEvent a_StopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;
            object l_MessageForServer = null;

            try
            {
                l_Error = new Error();
                a_TaskID.ZipFile = GetZipFileNameWithFolder();

                //Get all logs and save to temporary folder.
                l_Error = GetEventLog(a_TaskID);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get windows event logs ");
                    return l_Error;
                }

                //Deleting LocaleMetaData subfolders
                DeleteFolderLocaleMetaData();

                //Compress temporary folder into archive.
                l_Error = GenerateArchiveFile(a_TaskID.ZipFile);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to generate archive buffer");
                    return l_Error;
                }

                // The callback is attached before Notify because Notify hands the DTO over, and
                // PostCallback is the step that removes the zip and temp folder afterwards.
                a_TaskID.m_callback = PostCallback;

                l_MessageForServer = a_TaskID;
                m_Handler.Notify(eSAHWEventID.SAHW_SEND_TO_AI, ref l_MessageForServer);
            }
            catch (Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Get all windows event logs:
        /// </summary>
        private Error GetEventLog(AiDto l_AiDto)
        {
            Error l_Error = new Error();
            string l_Query = null;
            try
            {
                int[] arrLogLevel = Enum.GetValues(typeof(AiDto.eEventLevel)).Cast<int>().Select(x => x).ToArray();
                // Each eEventLogType value whose bits are all set in the DTO's EventLogType mask
                // gets its own export file; a mask naming two types writes two .evtx files.
                foreach (AiDto.eEventLogType l_eEventLogType in Enum.GetValues(typeof(AiDto.eEventLogType)))
                {
                    // Check LogType Values
                    if ((l_AiDto.EventLogType & l_eEventLogType) == l_eEventLogType)
                    {
                        String a_FileName = GetFileNameWithFolder(l_eEventLogType.ToString());
                        // A failed type is logged and the loop moves on to the next one. l_Error
                        // therefore holds the result of the last type exported, and an earlier
                        // failure does not change the return value.
                        l_Error = GetEvtxFileForAllEventTypes(l_eEventLogType.ToString(), l_AiDto, ref l_Query, arrLogLevel, a_FileName);
                        if (!l_Error.Success)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Failed to get event logs for {0}. Error description {1}", l_AiDto.EventLogType.ToString(), l_Error.FenbeRexErrorDescription));

                            // Will try to send the other event logs
                        }
                    }

                }
            }
            catch (Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }
        /// <summary>
        /// Builds the query for one log and exports the matching events to a_FileName through the
        /// system-call abstraction. The query is also written back through a_Query, so each log
        /// type overwrites the caller's variable.
        /// </summary>
        private Error GetEvtxFileForAllEventTypes(string a_EventLogType, AiDto a_AiDto, ref string a_Query, int[] a_EventLevels, string a_FileName)
        {
            Error l_Error = null;
            try
            {
                l_Error = new Error();
                l_Error = BuildQuery(a_EventLogType, a_EventLevels, a_AiDto.EventLevel, a_AiDto.RelativeTimeSpan, ref a_Query);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to build query for event log type = {0}. Error description {1}", a_EventLogType, l_Error.FenbeRexErrorDescription));
                    return l_Error;
                }

                //Save file as Evtx
                CSingleton<FenbeRex.ZendaNex.SystemCallFactory.SystemCallFactory>.CreateInstance().CreateInstance().ExportLogAndMessages(a_EventLogType, a_Query, a_FileName);
            }
            catch (Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Deletes the LocaleMetaData subfolder and its contents from the AI folder, so the archive
        /// holds only the exported files. Any exception is logged and swallowed, so archiving goes
        /// ahead anyway.
        /// </summary>
        private void DeleteFolderLocaleMetaData()
        {
            ISystemCall l_SystemCall = null;
            Error l_Error = null;
            try
            {
                l_Error = new Error();
                l_SystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                string l_Path = Path.Combine(PathToAiFile, "LocaleMetaData");
                if (l_SystemCall.DirectoryExists(l_Path))
                {
                    l_SystemCall.DirectoryDelete(l_Path, true);
                }
            }
            catch(Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
        }

        /// <summary>
        /// Also creates the AI folder when it is missing, so the export has somewhere to write. The
        /// caller passes the log type name, and the result looks like
        /// &lt;folder&gt;\&lt;machine&gt;_&lt;type&gt;_&lt;yyyy&gt;_&lt;MM&gt;_&lt;dd&gt;_&lt;HHmmss&gt;.evtx,
        /// to the second.
        /// </summary>
        private string GetFileNameWithFolder(string a_EventLevel)
        {
            string l_Folder = PathToAiFile;

            if (!Directory.Exists(l_Folder))
            {
                Directory.CreateDirectory(l_Folder);
            }
            return string.Format("{3}\\{0}_{1}_{2}.evtx", Environment.MachineName, a_EventLevel, DateTime.Now.ToString("yyyy'_'MM'_'dd'_'HHmmss"), l_Folder);
        }

        /// <summary>
        /// The zip goes in the temp root, not in the AI folder, so the archive never includes
        /// itself and the folder can be deleted without touching it. The name looks like
        /// &lt;machine&gt;_&lt;yyyy&gt;_&lt;MM&gt;_&lt;dd&gt;_&lt;HHmmss&gt;.zip.
        /// </summary>
        private String GetZipFileNameWithFolder()
        {
            String l_Folder = Path.GetTempPath();
            return String.Format("{2}\\{0}_{1}.zip", Environment.MachineName, DateTime.Now.ToString("yyyy'_'MM'_'dd'_'HHmmss"), l_Folder);
        }

        // Build the xml query to get log with specified log level and time span
        private Error BuildQuery(string a_LogName, int[] a_LogsLevels, AiDto.eEventLevel a_eEventLevel, int a_LastHours, ref string a_Query)
        {
            string l_Path = null;
            TimeSpan l_TimeSpan;
            var l_Error = new Error();
            try
            {
                var List = new QueryList();
                List.Query = new QueryItem();
                List.Query.Id = 0;
                List.Query.Path = a_LogName;

                //Calculate relative Time span for LastHours
                l_TimeSpan = new TimeSpan(a_LastHours, 0, 0);
                StringBuilder l_LogLevel = new StringBuilder();
                // Levels are numbered by position: the first value Enum.GetValues returns (in
                // ascending order) becomes Level 1, the next Level 2, and so on, whatever numeric
                // values the enum members hold.
                int l_LogLevelCounter = 1;
                foreach (AiDto.eEventLevel l_eEventLevel in Enum.GetValues(typeof(AiDto.eEventLevel)))
                {
                    GetLogLevel(a_eEventLevel, l_eEventLevel, l_LogLevelCounter, ref l_LogLevel);
                    l_LogLevelCounter++;
                }
                // With a_LastHours 24 and the first and third levels selected, the text is
                // *[System[(Level = 1 or Level = 3) and TimeCreated[timediff(@SystemTime) <=
                // 86400000]]], which selects events of those levels no older than 24 hours.
                l_Path = string.Format("*[System[({0}) and TimeCreated[timediff(@SystemTime) <= {1}]]]", l_LogLevel.ToString(), l_TimeSpan.TotalMilliseconds);

                List.Query.Select = new SelectQuery();
                List.Query.Select.Path = a_LogName;
                List.Query.Select.Text = l_Path;

                l_Error = SerializeObject(List, Encoding.ASCII, ref a_Query);
            }
            catch (Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }
        /// <summary>
        /// Appends "Level = n" when every bit of a_eEventLevel is set in the requested mask, and
        /// puts " or " between terms so they form one XPath disjunction.
        /// </summary>
        private void GetLogLevel(AiDto.eEventLevel a_CheckLogLevel, AiDto.eEventLevel a_eEventLevel, int a_Level, ref StringBuilder l_Level)
        {
            if ((a_CheckLogLevel & a_eEventLevel) == a_eEventLevel)
            {
                if (l_Level.Length > 0)
                {
                    l_Level.Append(" or ");
                }
                l_Level.Append(string.Format("Level = {0}", a_Level));
            }
        }
        
        private string GetLogType(AiDto.eEventLogType a_CheckLogType, AiDto.eEventLogType a_eEventType)
        {
            if ((a_CheckLogType & a_eEventType) == a_eEventType)
            {
                return a_eEventType.ToString();
            }
            return string.Empty;

        }
        /// <summary>
        /// Serialize the Query Object to XML
        /// </summary>
        private Error SerializeObject(QueryList a_QueryList, Encoding a_Encoding, ref string a_Query)
        {
            Error l_Error = null;
            try
            {
                l_Error = new Error();
                MemoryStream tempStream = new MemoryStream();

                var serializer = new XmlSerializer(a_QueryList.GetType());
                var xmlWrtingSettings = new XmlWriterSettings();
                var xmlNamespaces = new XmlSerializerNamespaces();

                xmlWrtingSettings.Encoding = a_Encoding;
                xmlWrtingSettings.OmitXmlDeclaration = true;
                xmlWrtingSettings.CheckCharacters = true;


                // Leaving out the declaration and mapping the empty prefix to the empty namespace
                // gives bare XML such as <QueryList><Query Id="0" Path="..."><Select
                // Path="...">...</Select></Query></QueryList>, with no xmlns attributes.
                xmlNamespaces.Add(string.Empty, string.Empty);

                using (XmlWriter writer = XmlWriter.Create(tempStream, xmlWrtingSettings))
                {
                    serializer.Serialize(writer, a_QueryList, xmlNamespaces);

                }
                // The bytes are decoded with the same encoding they were written in; XmlWriter has
                // escaped the query's <= as &lt;= in the text.
                a_Query = a_Encoding.GetString(tempStream.ToArray());
            }
            catch (Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Zips the AI folder into a_ZipFileName and posts an activity-log message for the outcome;
        /// FileMode.Create replaces any existing file with the same name.
        /// </summary>
        private Error GenerateArchiveFile(String a_ZipFileName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;
            IGenerateArchive l_GenerateArchiveZip = null;
            try
            {
                l_Error = new Error();
                GenerateArchiveHelper l_GenerateArchiveHelper = new GenerateArchiveHelper();
                List<ZipFolderInformation> l_ZipFolders = new List<ZipFolderInformation>();// will get the directory that is log files and the names
                l_GenerateArchiveZip = CSingleton<GenerateArchiveHelperFactory>.CreateInstance().CreateInstance();
                // If the AI folder does not exist, the list stays empty and this call still
                // succeeds, so the zip step runs with no folders.
                l_Error = BuildAllRequiredDirectories(l_ZipFolders);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(" Failed to  gathering logs directory");

                    //Notifying GUI
                    HandlerHelper.SendActivityLog(m_Handler, "Retrieve AiAgent logs", string.Format("Failed to send the AiAgent logs file to the server, Description: {0}", l_Error.FenbeRexErrorDescription));
                    return l_Error;
                }
                using (FileStream a_FileStream = new FileStream(a_ZipFileName, FileMode.Create, FileAccess.Write))
                {
                    l_Error = l_GenerateArchiveZip.ZipFoldresIntoBuffer(l_ZipFolders, a_FileStream);
                    if (!l_Error.Success)
                    {
                        Console.WriteLine("Failed to Zip folders");

                        //Notifying GUI
                        HandlerHelper.SendActivityLog(m_Handler, "Retrieve AiAgent logs", string.Format("Failed to send the AiAgent logs file to the server, Description: {0}", l_Error.FenbeRexErrorDescription));
                        return l_Error;
                    }
                }

                //Notifying GUI
                HandlerHelper.SendActivityLog(m_Handler, "Retrieve windows event logs", "The windows event logs have been sent to the server");
            }
            catch (Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Error;
        }

        /// <summary>
        /// Adds one entry covering every file (*.*) in the AI folder, with the folder as base root
        /// and an empty additional relative path.
        /// </summary>
        private Error BuildAllRequiredDirectories(List<ZipFolderInformation> a_TargetRootDirectoriesList)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;
            try
            {
                l_Error = new Error();
                String l_SrcPath = PathToAiFile;
                if (CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().DirectoryExists(l_SrcPath))
                {
                    var l_ZipFolderInformation = new ZipFolderInformation();
                    var l_FileExtensions = new string[] { "*.*" };

                    l_ZipFolderInformation.AdditionalRelativeFromRootPath = string.Empty;
                    l_ZipFolderInformation.FiltersArr = l_FileExtensions;
                    l_ZipFolderInformation.BaseRootPath = PathToAiFile;

                    a_TargetRootDirectoriesList.Add(l_ZipFolderInformation);
                }

            }
            catch (Exception exc)
            {
                l_Error.SetError(exc);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Error;
        }
        /// <summary>
        /// Cleans up after the upload: deletes the file named in the HwImplPostStructureUploadFile
        /// passed as l_DataFromAgent, then the whole AI folder. A wrong type or an I/O error is
        /// caught and logged, and the method returns true either way.
        /// </summary>
        protected bool PostCallback(object a_DataFromServer, bool a_Result, object l_DataFromAgent)
        {
            var l_Error = new Error();
            HwImplPostStructureUploadFile l_UploadFileInfo = null;
            try
            {
                l_UploadFileInfo = (HwImplPostStructureUploadFile)l_DataFromAgent;
                if (File.Exists(l_UploadFileInfo.UploadFilePath))
                {
                    File.Delete(l_UploadFileInfo.UploadFilePath);
                }

                if (Directory.Exists(PathToAiFile))
                {
                    Directory.Delete(PathToAiFile, true);
                }
            }
            catch (Exception l_Exp)
            {
                l_Error.SetError(l_Exp);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return true;
        }
        #endregion
    }

    /// <summary>
    /// Describes the shape of the query XML: QueryList holds one Query, whose Id and Path are
    /// attributes, and whose Select element carries Path as an attribute and the XPath filter as
    /// its text.
    /// </summary>
    [XmlRootAttribute("QueryList", Namespace = "", IsNullable = false)]
    public class QueryList
    {
        [XmlElementAttribute("Query")]
        public QueryItem Query { get; set; }
    }
    [XmlRootAttribute("Query", Namespace = "", IsNullable = false)]
    public class QueryItem
    {
        [XmlAttributeAttribute()]
        public int Id { get; set; }

        [XmlAttributeAttribute()]
        public string Path { get; set; }

        [XmlElementAttribute("Select")]
        public SelectQuery Select { get; set; }
    }

    [XmlRootAttribute("Select", Namespace = "", IsNullable = false)]
    public class SelectQuery
    {
        [XmlAttributeAttribute()]
        public string Path { get; set; }
        [XmlTextAttribute()]
        public string Text { get; set; }
    }
    

}
