/*
 * Adapts two TeamViewer session managers to the agent's Handler lifecycle. Init checks the
 * EmbeddedServicesHandler switch and this handler's own config entry, then builds and initialises
 * both managers, and m_bIsInstall records that this was done. Start, Stop and Dispose forward to
 * both managers in turn. InvokeAction routes each opcode either to an immediate session start on
 * the session manager or to the attended manager's command queue. InvokeAction refuses work until
 * Init has set the flag, while Start and Stop assume Init built the managers.
 */
using System;
using System.Linq;
using FenbeRex.AgentObjectsManager;
using Microsoft.Win32;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer;

namespace FenbeRex.AgentObjectsManager.Handlers.TeamViewer
{
    class TeamViewerHandler : Handler, IDisposable
    {
        protected TeamViewerSessionManager m_TeamViewerSessionManager;
        protected TeamViewerAttendedSessionManager m_TeamViewerAttendedSessionManager;
        /// <summary>
        /// Set by Init once both managers are built. It blocks a second Init, makes IsInstalled
        /// report success and lets InvokeAction dispatch.
        /// </summary>
        protected bool m_bIsInstall;

        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig config = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig handlerConfig = null;
            try
            {
                // A repeated call returns SAHW_ERR_ALREADY_INITIALIZED and leaves the existing
                // managers untouched.
                if (m_bIsInstall)
                {
                    eError = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                }
                else if (ConfigurationHelper.GetPropertiesValueAsNumber(config, "EmbeddedServicesHandler", "EnableEmbeddedServices") == 0)
                {
                    // Only an exact 0 counts as disabled; any other number in
                    // EnableEmbeddedServices lets setup continue.
                    Log4cplus.Persistent_LogMessage("The Embedded Services is disable, To Enable set Property EnableEmbeddedServices value to 1");
                    eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                }
                else
                {
                    handlerConfig = ConfigurationHelper.FindHandler("TeamViewerHandler", config);
                    if (handlerConfig == null)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", "TeamViewerHandler"));
                        eError = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                    }
                    else if (handlerConfig.Enable == 0)
                    {
                        Log4cplus.Persistent_LogMessage(string.Format("Handler is not enable :{0}", "TeamViewerHandler"));
                        // A present but disabled entry yields a warning code and leaves the flag
                        // false, so a later Init call goes through these checks again.
                        eError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
                    }
                    else
                    {
                        m_TeamViewerSessionManager = new TeamViewerSessionManager();
                        // The session manager's Init result is not inspected; only the attended
                        // manager's failure changes the returned code.
                        m_TeamViewerSessionManager.Init(config, this);
                        m_TeamViewerAttendedSessionManager = new TeamViewerAttendedSessionManager();
                        error = m_TeamViewerAttendedSessionManager.Init(this);
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to init team viewer attended session manager");
                            eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                        }
                        // Reached even when the attended manager failed, so that case returns
                        // SAHW_ERR_INTERNAL yet still counts as installed for IsInstalled and
                        // InvokeAction.
                        m_bIsInstall = true;
                    }
                }
            }
            catch (Exception ex)
            {
                eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                // An exception from either manager's construction or Init lands here, so the
                // handler is recorded as not installed.
                m_bIsInstall = false;
            }
            return eError;
        }
        public override bool Enable(bool _Enable, long ID)
        {
            // Always throws, so this handler cannot be toggled through Enable.
            throw new Exception("The method or operation is not implemented.");
        }

        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            if (!m_bIsInstall)
            {
                eError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }

        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            // Neither manager is null-checked here, so Start must follow a successful Init. The
            // result reflects only the session manager, and the attended manager's Start outcome
            // is ignored.
            error = m_TeamViewerSessionManager.Start();
            m_TeamViewerAttendedSessionManager.Start();
            Log4cplus.DEBUG_LogMessage("Leave");
            return error.Success;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            try
            {
                // The session manager is stopped first. Its failure is only logged and does not
                // prevent the attended manager from stopping.
                error = m_TeamViewerSessionManager.Stop();
                if (!error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to stop team viewer session manager");
                }
                m_TeamViewerAttendedSessionManager.Stop();
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so Stop never throws. This includes calls
                // on managers that Init never created.
                Error localtError = new Error();
                localtError.SetError(e);
                Log4cplus.ERROR_LogMessage(localtError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            TeamViewerSessionDTO newTeamViewerSession;
            
            try
            {
                if (!m_bIsInstall)
                {
                    error.SetError(eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL, string.Format("The handler {0} not install", "EmbeddedServicesHandler"));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }
                else
                {
                    // A cast to the wrong DTO type throws InvalidCastException, which the catch
                    // below turns into the returned error code.
                    switch (iOpcode)
                    {
                        case eSAHWEventID.SAHW_TEAM_VIEWER_START_SESSION:
                            newTeamViewerSession = (TeamViewerSessionDTO)pData;
                            // The session start runs synchronously, so its outcome becomes the
                            // returned code.
                            error = m_TeamViewerSessionManager.StartNewTeamViewerSession(newTeamViewerSession);
                            if (!error.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to start new team viewer session");
                            }
                            break;
                        case eSAHWEventID.SAHW_TEAM_VIEWER_START_ATTENDED_SESSION:
                            TeamViewerStartAttendedSessionDTO attendedSessionStartRequest = (TeamViewerStartAttendedSessionDTO)pData;
                            // The request is only queued, so the returned code says nothing about
                            // whether the attended session actually starts.
                            m_TeamViewerAttendedSessionManager.EnqueueCommand(attendedSessionStartRequest);
                            break;
                        default:
                            // Any other opcode is rejected with SAHW_ERR_BAD_PARAMS.
                            error.SetError(eSAEnumerationsError.SAHW_ERR_BAD_PARAMS, string.Format("Unknown Type of  iOpcode: {0} in  Credential Providers", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                            Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            // pResultData is never assigned, so callers get nothing back beyond this code.
            return error.FenbeRexError;

        }

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Stop swallows its own exceptions, so Dispose still reaches the null checks and
            // disposes whichever managers exist.
            Stop();
            if (m_TeamViewerSessionManager != null)
            {
                m_TeamViewerSessionManager.Dispose();
            }
            if (m_TeamViewerAttendedSessionManager != null)
            {
                m_TeamViewerAttendedSessionManager.Dispose();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
