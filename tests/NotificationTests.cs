using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.NamePipeCommunication;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.AgentWorker.Visitors;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>
    /// Broadcast and chat: the server's request text through its visitor to the notification its
    /// handler hands to SessionsManager, and the SessionsManager exchange with the session utility.
    /// </summary>
    [Collection("Worker")]
    public class NotificationTests
    {
        private const BindingFlags NON_PUBLIC = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Separator joined between the payload's positional fields. Fields are found by position,
        /// so an empty field must still be joined in to keep the later fields in place.
        /// </summary>
        private const string D = "9VITAMIN9NIMATIV9";
        private readonly WorkerFixture m_Worker;

        public NotificationTests(WorkerFixture a_Worker)
        {
            m_Worker = a_Worker;
        }

        /// <summary>
        /// Parses the request's payload as the visitor does, then runs the handler of the worker's
        /// device from the step after the session lookup (a Windows facility), with the session id
        /// that lookup adds. Returns the notification SessionsManager was given.
        /// </summary>
        private static NotificationImp Launch(AgentElementFunctinality a_Visitor, Dictionary<string, string> a_Parameters,
            string a_szDevice, string a_szHandler, string a_szLaunchMethod, string a_szPayload)
        {
            a_Visitor.AgentData = a_szPayload;
            // The parse must succeed before the handler runs, because the launch method reads the
            // same dictionary the parse fills.
            Assert.True((bool)a_Visitor.GetType().GetMethod("ParseServerParameters", NON_PUBLIC).Invoke(a_Visitor, null));
            // This is the session id that the skipped session lookup would add.
            a_Parameters["SESSION_ID"] = "0";

            DeviceInfoClass oInfo;
            Assert.Equal(eSAEnumerationsError.SAHW_NO_ERR, CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo(a_szDevice, out oInfo));
            IHandler oHandler = ((Dictionary<string, IHandler>)typeof(DeviceBase).GetField("m_HandlerListInstalled", NON_PUBLIC).GetValue(oInfo.m_pDevice))[a_szHandler];
            // Init runs only when the handler does not report itself installed, so a handler set
            // up by an earlier test is not initialised a second time.
            if (oHandler.IsInstalled() != eSAEnumerationsError.SAHW_NO_ERR) Assert.Equal(eSAEnumerationsError.SAHW_NO_ERR, oHandler.Init());
            Assert.Equal(eSAEnumerationsError.SAHW_NO_ERR, oHandler.GetType().GetMethod(a_szLaunchMethod, NON_PUBLIC).Invoke(oHandler, new object[] { a_Parameters }));

            NamePipeCommunicationThreadList oThreads = (NamePipeCommunicationThreadList)typeof(SessionsManager).GetField("m_oNotificationThreads", NON_PUBLIC)
                .GetValue(CSingleton<SessionsManager>.CreateInstance());
            // This relies on the launch having appended its thread last. A notification started in
            // between would be picked up instead.
            BaseNamePipeCommunicationThread oThread = oThreads.ToArray().Last();
            return (NotificationImp)oThread.GetType().GetProperty("Notification").GetValue(oThread);
        }

        private bool ActivityLogPosted(string a_szType, string a_szDescription)
        {
            // Requests and Bodies are read under one lock, so index i names the same request in
            // both lists.
            lock (m_Worker.Server.Requests)
            {
                for (int i = 0; i < m_Worker.Server.Requests.Count; i++)
                {
                    // A request without a body has a null entry. The empty array turns it into "",
                    // so the checks below simply fail.
                    string szBody = Encoding.UTF8.GetString(m_Worker.Server.Bodies[i] ?? new byte[0]);
                    if (m_Worker.Server.Requests[i].StartsWith("POST /activityLogEntry") && szBody.Contains("<Type>" + a_szType + "</Type>")
                        && szBody.Contains("<Description>" + a_szDescription + "</Description>"))
                        return true;
                }
            }
            return false;
        }

        [Fact]
        public void BroadcastAndChatFieldsReachTheirNotificationAndAClosedOneIsReported()
        {
            BroadcastRequestVisitor oBroadcast = new BroadcastRequestVisitor();
            // DomainName, Parameter1, Parameter2, MsgText, TextDirection, LeftButtonTxt, RightButtonTxt, Info, Date, ShowMoreButtonTxt (empty)
            NotificationImp oBroadcastNotification = Launch(oBroadcast, oBroadcast.ServerParameterDictionary, "BroadCastLauncher", "PopUpLauncherHandler", "LaunchBroadCast",
                string.Join(D, @"CORP\jdoe", "Info", "", "HelloTTTTWorld", "RTL", "OK", "", "", "2026-12-13", ""));
            Assert.Equal(eNotificationTypes.eBroadcastNotification, oBroadcastNotification.NotificationType);
            BroadcastNotificationData oData = oBroadcastNotification.BroadcastNotification;
            // An empty ShowMoreButtonTxt falls back to "More", and "TTTT" in MsgText becomes a
            // line break: "HelloTTTTWorld" gives "Hello\r\nWorld".
            Assert.Equal(new[] { @"CORP\jdoe", "Info", "Hello\r\nWorld", "OK", "More" },
                new[] { oData.UserName, oData.BroadcastType, oData.MessageBody, oData.ButtonValue, oData.ShowMoreButtonValue });
            Assert.True(oData.RTL);

            ChatRequestVisitor oChat = new ChatRequestVisitor();
            // DomainName, Parameter1 (empty), Date, GMT, ChatURL, Parameter2..6, Date1, ShowMoreButtonTxt
            NotificationImp oChatNotification = Launch(oChat, oChat.ServerParameterDictionary, "ChatLauncher", "ChatlauncherHandler", "LaunchChat",
                string.Join(D, @"CORP\jdoe", "", "2026-12-13", "GMT", "http://chat/?id=7&admin=Dana", "", "", "", "", "", "", "Open chat"));
            ChatNotificationData oChatData = oChatNotification.ChatNotification;
            // Accept and Deny are not in the payload and come back as "Accept" and "Deny". The
            // given ShowMoreButtonTxt is kept as sent.
            Assert.Equal(new[] { @"CORP\jdoe", "http://chat/?id=7&admin=Dana", "Accept", "Deny", "Open chat" },
                new[] { oChatData.UserName, oChatData.ChatURL, oChatData.AcceptString, oChatData.DenyString, oChatData.ShowMoreButtonValue });

            // Closed without an answer: the handlers report the failure to the server.
            CSingleton<SessionsManager>.CreateInstance().CloseNotificationByType(eNotificationTypes.eBroadcastNotification);
            CSingleton<SessionsManager>.CreateInstance().CloseNotificationByType(eNotificationTypes.eChatNotification);
            // Both entries must appear. The posts arrive on their own threads, hence the long
            // wait.
            Assert.True(WorkerFixture.WaitFor(() => ActivityLogPosted("BroadCast", "Encountered an unexpected error")
                && ActivityLogPosted("Chat", "Encountered an unexpected error"), 30000));
        }

        [Fact]
        public void TheUsersAnswerComesBackThroughThePipeToTheCallback()
        {
            // A fresh pipe name per run keeps a leftover pipe from an earlier run from being
            // reused.
            string szPipe = string.Format(@"\\.\pipe\NotificationTest_{0}", Guid.NewGuid().ToString("N"));
            NotificationImp oAnswer = null;
            bool bFailed = false;
            NotificationImp oNotification = new NotificationImp();
            oNotification.NotificationType = eNotificationTypes.eChatNotification;
            oNotification.ChatNotification = new ChatNotificationData { MessageHeader = "Chat", MessageBody = "Dana would like to chat", AcceptString = "Accept", DenyString = "Deny" };
            // The callbacks only record what came back. The wait below ends on either one.
            oNotification.SuccessCallback = a => oAnswer = (NotificationImp)a;
            oNotification.FailureCallBack = a => bFailed = true;

            // The session utility's own verb router, in this process so the test can press a button.
            Assembly oUtility = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FenbeRexSessionUtilities.exe"));
            object oParser = Activator.CreateInstance(oUtility.GetType("FenbeRex.SessionUtilities.CommandLineParse"), new object[] { new[] { "notification", szPipe } });
            object oExitCode = null;
            Thread oUtilityThread = new Thread(() => oExitCode = oParser.GetType().GetMethod("ParseCommandLine").Invoke(oParser, null));
            // The Windows Forms window the utility shows needs a single-threaded apartment.
            oUtilityThread.SetApartmentState(ApartmentState.STA);
            oUtilityThread.Start();

            // SessionsManager's worker for it; the session utility already runs, so it launches a no-op.
            BaseNamePipeCommunicationThread oThread = (BaseNamePipeCommunicationThread)Activator.CreateInstance(
                typeof(SessionsManager).Assembly.GetType("FenbeRex.AgentObjectsManager.NamePipeCommunication.NotificationNamePipeCommunicationThread"), true);
            Assert.True(((FenbeRex.ZendaNex.Error.Error)oThread.GetType().GetMethod("Init", new[] { typeof(uint), typeof(NotificationImp), typeof(string) }).Invoke(oThread, new object[] { 0u, oNotification, szPipe })).Success);
            oThread.SetProcessInitializationValues("/bin/true", 0, 2);
            Assert.True(oThread.Start().Success);

            Form oForm = null;
            // Invoke needs the window handle, so the wait also requires IsHandleCreated.
            Assert.True(WorkerFixture.WaitFor(() => (oForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Chat")) != null && oForm.IsHandleCreated, 20000));
            // The click runs on the utility's UI thread, not on the test thread.
            oForm.Invoke((MethodInvoker)(() => oForm.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Deny").PerformClick()));

            // The session utility's exit signal, as PopUpManager passes it on.
            Assert.True(WorkerFixture.WaitFor(() =>
            {
                object oData = null;
                // Sent again on every poll until a callback has run, so it does not matter when
                // the utility writes its answer.
                CSingleton<PopUpManager>.CreateInstance().Notify(eSAHWEventID.SAHW_POP_UP_EXIT_EVENT, ref oData);
                return oAnswer != null || bFailed;
            }, 20000));
            // ParseCommandLine returns only after the window has closed. Without this join,
            // oExitCode could still be null.
            Assert.True(oUtilityThread.Join(10000));
            Assert.Equal("Deny", oAnswer.ChatNotification.UserResponded);
            Assert.Equal(oNotification.NotificationID, oAnswer.NotificationID);
            Assert.Equal(eExitCodes.eNoError, (eExitCodes)oExitCode);
        }
    }
}
