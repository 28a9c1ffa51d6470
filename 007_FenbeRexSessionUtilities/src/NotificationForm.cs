using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// The notification window: the header, the body, and the buttons the notification data names
    /// (a broadcast's button, a chat's or remote control's accept and deny, show more). A button
    /// answers and closes; show more opens the body to its full height; the close box closes
    /// without an answer.
    /// </summary>
    class NotificationForm : Form
    {
        /// <summary>
        /// The data the buttons write their answer into.
        /// </summary>
        protected BaseNotificationData m_pNotificationData;
        protected TextBox m_pBodyTextBox;
        /// <summary>
        /// Written by CloseFromAgent on any thread, read in OnShown on the window's thread.
        /// </summary>
        protected bool m_bCloseRequested;

        public NotificationForm(BaseNotificationData a_pNotificationData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            FlowLayoutPanel l_pButtonsPanel = null;
            Label l_pHeaderLabel = null;
            ChatNotificationData l_pChatData = a_pNotificationData as ChatNotificationData;
            BroadcastNotificationData l_pBroadcastData = a_pNotificationData as BroadcastNotificationData;

            m_pNotificationData = a_pNotificationData;

            Text = a_pNotificationData.MessageHeader;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            // Show more doubles the height once: 200 becomes 400.
            ClientSize = new Size(420, 200);
            if (a_pNotificationData.RTL)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            m_pBodyTextBox = new TextBox();
            m_pBodyTextBox.Multiline = true;
            m_pBodyTextBox.ReadOnly = true;
            m_pBodyTextBox.TabStop = false;
            m_pBodyTextBox.ScrollBars = ScrollBars.Vertical;
            m_pBodyTextBox.Dock = DockStyle.Fill;
            m_pBodyTextBox.Text = a_pNotificationData.MessageBody;

            l_pHeaderLabel = new Label();
            l_pHeaderLabel.Text = a_pNotificationData.MessageHeader;
            l_pHeaderLabel.Font = new Font(Font, FontStyle.Bold);
            l_pHeaderLabel.Dock = DockStyle.Top;
            l_pHeaderLabel.Height = 30;
            l_pHeaderLabel.TextAlign = ContentAlignment.MiddleLeft;

            l_pButtonsPanel = new FlowLayoutPanel();
            l_pButtonsPanel.Dock = DockStyle.Bottom;
            l_pButtonsPanel.Height = 40;
            l_pButtonsPanel.FlowDirection = FlowDirection.RightToLeft;

            // The panel flows right to left, so the first button added sits rightmost: deny at the
            // edge, accept to its left, show more last.
            if (l_pChatData != null)
            {
                AddAnswerButton(l_pButtonsPanel, l_pChatData.DenyString);
                AddAnswerButton(l_pButtonsPanel, l_pChatData.AcceptString);
            }
            else if (l_pBroadcastData != null)
            {
                AddAnswerButton(l_pButtonsPanel, l_pBroadcastData.ButtonValue);
            }

            if (!string.IsNullOrEmpty(a_pNotificationData.ShowMoreButtonValue))
            {
                Button l_pShowMoreButton = new Button();
                l_pShowMoreButton.Text = a_pNotificationData.ShowMoreButtonValue;
                l_pShowMoreButton.AutoSize = true;
                l_pShowMoreButton.Click += delegate
                {
                    // Doubles the current height; the button is hidden so this happens only once.
                    ClientSize = new Size(ClientSize.Width, ClientSize.Height * 2);
                    l_pShowMoreButton.Visible = false;
                };
                l_pButtonsPanel.Controls.Add(l_pShowMoreButton);
            }

            // Added first so it docks last: the header and buttons take their edges and the body
            // fills what is left.
            Controls.Add(m_pBodyTextBox);
            Controls.Add(l_pButtonsPanel);
            Controls.Add(l_pHeaderLabel);

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected void AddAnswerButton(FlowLayoutPanel a_pButtonsPanel, string a_szText)
        {
            // An empty or null text gives no button, so data without an accept or deny string
            // shows only the others.
            if (string.IsNullOrEmpty(a_szText))
            {
                return;
            }
            Button l_pButton = new Button();
            l_pButton.Text = a_szText;
            l_pButton.AutoSize = true;
            l_pButton.Click += delegate
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: The user pressed {0}", a_szText));
                SetAnswer(m_pNotificationData, a_szText);
                // Closed with the stop flag unset, so the engine sends the answer back.
                Close();
            };
            a_pButtonsPanel.Controls.Add(l_pButton);
        }

        /// <summary>
        /// Puts the pressed button into the notification: a broadcast is acknowledged by any of
        /// its buttons; a chat or remote control answer is the button's text, and an accepted chat
        /// opens its chat page.
        /// </summary>
        public static void SetAnswer(BaseNotificationData a_pNotificationData, string a_szButtonText)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            ChatNotificationData l_pChatData = a_pNotificationData as ChatNotificationData;
            BroadcastNotificationData l_pBroadcastData = a_pNotificationData as BroadcastNotificationData;

            // Broadcast is checked first; data of any other type than broadcast or chat gets no
            // answer.
            if (l_pBroadcastData != null)
            {
                l_pBroadcastData.UserResponded = true;
            }
            else if (l_pChatData != null)
            {
                l_pChatData.UserResponded = a_szButtonText;
                // Exact, case-sensitive match; only the accept text opens the chat page.
                if (a_szButtonText == l_pChatData.AcceptString && !string.IsNullOrEmpty(l_pChatData.ChatURL))
                {
                    try
                    {
                        Process.Start(l_pChatData.ChatURL);
                    }
                    catch (Exception l_oException)
                    {
                        // The answer is already set, so a failed launch still goes back as
                        // accepted.
                        Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to open the chat {0}, System Error {1}, System Description {2}",
                            l_pChatData.ChatURL, Marshal.GetLastWin32Error(), l_oException.Message));
                    }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// May be called from any thread, also before the window is shown.
        /// </summary>
        public void CloseFromAgent()
        {
            // Set first: without a handle there is nothing to post to, and OnShown closes the form
            // once it appears.
            m_bCloseRequested = true;
            if (IsHandleCreated)
            {
                // Posts the close to the window's thread, since Close must not run on the pipe
                // thread.
                BeginInvoke(new MethodInvoker(Close));
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Covers a stop that came between the form's creation and its first showing.
            if (m_bCloseRequested)
            {
                Close();
            }
        }
    }
}
