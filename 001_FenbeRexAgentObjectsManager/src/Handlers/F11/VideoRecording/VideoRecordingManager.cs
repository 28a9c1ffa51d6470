/*
 * Drives the video-ticket hot-key dialog for a user session. BuildTranslationRequest turns the
 * keys of an embedded XML resource into a JSON array of key/value pairs with empty values.
 * LaunchVideoRecordingToUserSession takes translated pairs of the same shape and maps each key to
 * a DisplyStrings property through that resource. It attaches the result to the session's hot-key
 * data and shows a hot-key notification through SessionsManager. The callbacks then submit through
 * SubmitScreenshotManager or unregister the session's hot-key task. Init must run first, because
 * launch and both callbacks use the two managers it stores.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.ZendaNex.PasswordServicesWizard.Communication;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Handlers.F11.VideoRecording
{
    internal class VideoRecordingManager
    {
        #region Data Members

        /// <summary>
        /// Indexed by session id to get that session's hot-key data; UnRegistrationTask is called
        /// on it when a dialog ends without a submit.
        /// </summary>
        protected HotKeyEventManager m_HotKeyEventManager;
        /// <summary>
        /// Used by the success callback for both image and video submissions.
        /// </summary>
        protected SubmitScreenshotManager m_SubmitScreenshotManager;

        #endregion

        #region Constructor (s)

        /// <summary>
        /// Holds no state until Init is called.
        /// </summary>
        public VideoRecordingManager()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

        #region Public Methodes

        public void Init (HotKeyEventManager a_HotKeyEventManager, SubmitScreenshotManager a_SubmitScreenshotManager)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_HotKeyEventManager = a_HotKeyEventManager;
            m_SubmitScreenshotManager = a_SubmitScreenshotManager;

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        /// <summary>
        /// The output is UTF-8 JSON with one entry per resource key and each value left empty; two
        /// keys in the resource, for example, give a two-element array. Any exception, such as a
        /// malformed resource, leaves a_TranslationRequest unchanged and is returned as the Error.
        /// </summary>
        public Error BuildTranslationRequest(ref byte[] a_TranslationRequest)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            List<PairValue> l_List = null;

            try
            {
                l_List = new List<PairValue>();

                foreach (string l_Key in ReadVideoTicketTranslationsStrings().Keys)
                {
                    PairValue l_PairValue = new PairValue();

                    l_PairValue.key = l_Key;
                    l_PairValue.value = String.Empty;
                    l_List.Add(l_PairValue);
                }

                // Newtonsoft serializes the PairValue array, and the resulting bytes replace
                // whatever array the caller passed by ref.
                a_TranslationRequest = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(l_List.ToArray()));
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// a_TranslationJsonsString must be a JSON array of PairValue entries whose keys all appear
        /// in the resource. The session must already have hot-key data in m_HotKeyEventManager,
        /// because the object the indexer returns is updated in place.
        /// </summary>
        public Error LaunchVideoRecordingToUserSession(uint a_SessionID, string a_TranslationJsonsString)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            DisplyStrings l_DisplyStrings = null;
            HotKeyEventNotificationData l_HotKeyEventNotificationData = null;
            NotificationImp l_NotificationImp = new NotificationImp();

            try
            {
                l_Error = BuildDisplayStrings(a_TranslationJsonsString, ref l_DisplyStrings);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build display strings");
                }
                else
                {
                    l_HotKeyEventNotificationData = m_HotKeyEventManager[a_SessionID];
                    // The data object carries the display strings into the notification built
                    // below.
                    l_HotKeyEventNotificationData.StringsToDisply = l_DisplyStrings;

                    l_NotificationImp = new NotificationImp();
                    l_NotificationImp.EnableToastNotifications = false;
                    l_NotificationImp.HotKeyEventData = l_HotKeyEventNotificationData;
                    l_NotificationImp.NotificationType = eNotificationTypes.eHotKeyNotification;
                    // Both callbacks are bound to this instance, so they use the managers stored
                    // by Init.
                    l_NotificationImp.FailureCallBack += new OnFinish(VideoRecordingFailureCallBack);
                    l_NotificationImp.SuccessCallback += new OnFinish(VideoRecordingSuccessCallBack);


                    // Convert.ToInt32 throws OverflowException for a session id above
                    // int.MaxValue; the catch below turns that into the returned Error.
                    l_Error = CSingleton<SessionsManager>.CreateInstance().ShowNotification(Convert.ToInt32(a_SessionID), l_NotificationImp);
                    if (!l_Error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to show hot key notification");
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        #endregion

        #region Private Methodes

        /// <summary>
        /// Parses the embedded VideoTicketTranslationsKeys XML, mapping each key to a DisplyStrings
        /// property name. Each child of the root element must carry "key" and "property"
        /// attributes. There is no catch here: a missing attribute, or a duplicate key
        /// (Dictionary.Add throws ArgumentException), propagates to the calling method's catch. The
        /// resource is reparsed on every call.
        /// </summary>
        protected Dictionary<string, string> ReadVideoTicketTranslationsStrings()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Dictionary<string, string> l_Dictionary = null;
            XmlDocument l_XmlDocument = null;
            StringReader l_StringReader = null;
            string l_XmlDataBuffer = null;

            l_XmlDocument = new XmlDocument();
            l_Dictionary = new Dictionary<string, string>();

            using (l_StringReader = new StringReader(Properties.Resources.VideoTicketTranslationsKeys))
            {
                l_XmlDataBuffer = l_StringReader.ReadToEnd();
                l_XmlDocument.LoadXml(l_XmlDataBuffer);
                foreach (XmlNode l_XmlNode in l_XmlDocument.DocumentElement.ChildNodes)
                {
                    string l_Key = l_XmlNode.Attributes["key"].Value;
                    string l_Value = l_XmlNode.Attributes["property"].Value;

                    l_Dictionary.Add(l_Key, l_Value);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Dictionary;
        }

        /// <summary>
        /// Keys are mapped to property names through ReadVideoTicketTranslationsStrings, and each
        /// value is set by reflection, so each named property must accept a string. For example, a
        /// pair whose key maps to property P sets a_DisplyStrings.P to that pair's value.
        /// </summary>
        protected Error BuildDisplayStrings(string a_TranslationJsonsString, ref DisplyStrings a_DisplyStrings)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            Dictionary<string, string> l_VideoTicketTranslations = null;
            Type l_DisplyStringsType = null;
            PropertyInfo l_PropertyInfo = null;

            try
            {
                PairValue[] l_DataToTranslate =  Newtonsoft.Json.JsonConvert.DeserializeObject<PairValue[]>(a_TranslationJsonsString);
                l_VideoTicketTranslations = ReadVideoTicketTranslationsStrings();
                a_DisplyStrings = new DisplyStrings();
                l_DisplyStringsType = a_DisplyStrings.GetType();

                foreach (PairValue l_PairValue in l_DataToTranslate)
                {
                    // A key that is absent from the resource throws KeyNotFoundException, which
                    // the catch turns into the returned Error.
                    string l_PropertyName = l_VideoTicketTranslations[l_PairValue.key];
                    l_PropertyInfo = l_DisplyStringsType.GetProperty(l_PropertyName);
                    if (l_PropertyInfo == null)
                    {
                        l_Error.SetError(0, string.Format("Can not found property {0} in {1} object", l_PropertyName, l_DisplyStringsType.Name));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        // Stops at the first missing property. a_DisplyStrings is already assigned
                        // by then, so the caller gets a partly filled object along with the Error.
                        break;
                    }

                    l_PropertyInfo.SetValue(a_DisplyStrings, l_PairValue.value, null);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Runs when the notification finishes successfully. Image and video actions both go to
        /// InvokeSubmitScreenshot; cancel and any other action unregister the session's hot-key
        /// task.
        /// </summary>
        protected void VideoRecordingSuccessCallBack(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            HotKeyEventNotificationData l_HotKeyEventNotificationData = null;

            try
            {
                l_HotKeyEventNotificationData = ((NotificationImp)a_INotification).HotKeyEventData;

                switch (l_HotKeyEventNotificationData.HotKeyAction)
                {
                    case eHotKeyAction.eSubmitImage:
                        m_SubmitScreenshotManager.InvokeSubmitScreenshot(l_HotKeyEventNotificationData.SessionID);
                        break;
                    case eHotKeyAction.eSubmitVideo:
                        m_SubmitScreenshotManager.InvokeSubmitScreenshot(l_HotKeyEventNotificationData.SessionID);
                        break;
                    case eHotKeyAction.eCancel:
                        Log4cplus.INFO_LogMessage("The Video ticket have been cancel");
                        m_HotKeyEventManager.UnRegistrationTask(l_HotKeyEventNotificationData.SessionID);
                        break;
                    default:
                        Log4cplus.ERROR_LogMessage("The Video ticket window was closed unexpectedly");
                        m_HotKeyEventManager.UnRegistrationTask(l_HotKeyEventNotificationData.SessionID);
                        break;
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                m_HotKeyEventManager.UnRegistrationTask(l_HotKeyEventNotificationData.SessionID);
            }
            finally
            {
                try
                {
                    // The recorded video file is deleted whatever the action once handling
                    // returns, so InvokeSubmitScreenshot must be finished with it by then.
                    if (l_HotKeyEventNotificationData != null && !string.IsNullOrEmpty(l_HotKeyEventNotificationData.VideoFileName) && File.Exists(l_HotKeyEventNotificationData.VideoFileName))
                    {
                        File.Delete(l_HotKeyEventNotificationData.VideoFileName);
                    }
                }
                catch (Exception l_Exception)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception occurred when try to delete file {0}, System description {1}", l_HotKeyEventNotificationData.VideoFileName, l_Exception.Message));
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs when the notification reports failure. The session's hot-key task is unregistered
        /// in the finally block regardless of what happened before; unlike the success path, the
        /// video file is not deleted here.
        /// </summary>
        protected void VideoRecordingFailureCallBack(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            HotKeyEventNotificationData l_HotKeyEventNotificationData = null;

            try
            {
                l_HotKeyEventNotificationData = ((NotificationImp)a_INotification).HotKeyEventData;
                l_Error.SetError(0, "The hot key event ended unexpectedly");
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                m_HotKeyEventManager.UnRegistrationTask(l_HotKeyEventNotificationData.SessionID);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }
}
