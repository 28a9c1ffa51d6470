/*
 * Connects the agent's hot-key events and shortcut creation to two handlers looked up by name in
 * the inherited m_HandlerListInstalled table. Init runs the base setup, requires "HotKeyHandler"
 * to be present, registers this device for five event ids on it, and then calls InstallShortcut.
 * InstallShortcut drives shortcut creation by calling StatusChanged directly. StatusChanged sends
 * shortcut opcodes to "ShortcutHandler" and the hot-key event to "HotKeyHandler". Both paths fetch
 * their handler through GetHandler, which initialises a handler on first use when it reports that
 * it is not installed.
 */
using System;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Security.Principal;


namespace FenbeRex.AgentObjectsManager.Devices.HotKey
{
	internal class HotKeyDevice: DeviceBase, IObserver
	{
        /// <summary>
        /// Runs at the end of Init, after registration. The first-time hot-key shortcut is built
        /// only when the FirstTime setting is "y" or "Y", because the value is lowered before it is
        /// compared. The Start menu shortcut is generated on every Init that gets this far. Both
        /// calls go through StatusChanged with a null payload and fall inside its shortcut range,
        /// so they reach "ShortcutHandler".
        /// </summary>
        protected void InstallShortcut()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            object pData = null;

            if (CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.FirstTime.ToLower() == "y")
            {
				StatusChanged(AgentDeviceDefinitions.AGENT_DEVICE_NULL, eSAHWEventID.SAHW_BUILD_HOT_KEY_SHORTCUT, ref pData);
            }

            StatusChanged(AgentDeviceDefinitions.AGENT_DEVICE_NULL, eSAHWEventID.SAHW_GENERATE_SHORTCUT_IN_START_MENU, ref pData);

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// Returns the named handler ready for use, or null in three cases: the name is absent from
        /// the table, Init fails after IsInstalled reports a code other than SAHW_NO_ERR, or an
        /// exception is thrown. Each null case is logged, so callers only need a null check. A
        /// handler that already reports SAHW_NO_ERR is returned without calling Init.
        /// </summary>
        protected IHandler GetHandler(string a_HandlerName)
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = null;
            IHandler handler = null;
            eSAEnumerationsError installRes = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                error = new Error();


                if (!m_HandlerListInstalled.ContainsKey(a_HandlerName))
                {
                    error.SetError(0, string.Format(@"The Handler {0} not found", a_HandlerName));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    return handler;
                }

                handler = m_HandlerListInstalled[a_HandlerName];

                installRes = handler.IsInstalled();

                if (installRes != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.DEBUG_LogMessage(string.Format("{0} Is not installed", "HotKeyHandler"));

                    installRes = handler.Init();

                    if (installRes != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        error.SetError(installRes, string.Format("Failed to init handler {0}", a_HandlerName));
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        return null;
                    }
                }

            }
            catch (Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                handler = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return handler;
        }


		public override eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			eSAEnumerationsError eSAErrorEnum = eSAEnumerationsError.SAHW_NO_ERR;

			eSAErrorEnum = base.Init(a_DeviceConfig);
			if (eSAErrorEnum != eSAEnumerationsError.SAHW_NO_ERR)
			{
				return eSAErrorEnum;
			}

			// Only "HotKeyHandler" must exist here. "ShortcutHandler" is not checked until
			// GetHandler needs it, so a missing shortcut handler is logged there and does not fail
			// Init.
			if (!m_HandlerListInstalled.ContainsKey("HotKeyHandler"))
			{
				Log4cplus.ERROR_LogMessage(string.Format("Failed to find handler: {0}", "HotKeyHandler"));
				eSAErrorEnum = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
				return eSAErrorEnum;
			}

			m_HandlerListInstalled["HotKeyHandler"].Register(this, eSAHWEventID.SAHW_HOT_KEY_EVENT);
			m_HandlerListInstalled["HotKeyHandler"].Register(this, eSAHWEventID.SAHW_SHOW_FIRST_TIME_INFO);
			m_HandlerListInstalled["HotKeyHandler"].Register(this, eSAHWEventID.SAHW_SHORTCUT_AGENT_STARTED);
			m_HandlerListInstalled["HotKeyHandler"].Register(this, eSAHWEventID.SAHW_SHORTCUT_AGENT_LOGGED_OUT);
			m_HandlerListInstalled["HotKeyHandler"].Register(this, eSAHWEventID.SAHW_SHORTCUT_START);

			InstallShortcut();

			Log4cplus.DEBUG_LogMessage("Leave");
			return eSAErrorEnum;
		}

		public override void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			IHandler handler = null;
			eSAEnumerationsError err = eSAEnumerationsError.SAHW_NO_ERR;
			object retData = null;

			if (iOpcode == eSAHWEventID.SAHW_HOT_KEY_EVENT)
			{
				Log4cplus.DEBUG_LogMessage("Get HotKey Event");
				handler = GetHandler("HotKeyHandler");

				if (handler == null)
					return;

				err = handler.InvokeAction(iOpcode, pData, ref retData);

				if (err != eSAEnumerationsError.SAHW_NO_ERR)
					Log4cplus.ERROR_LogMessage(string.Format("Failed to invoke action of  {0} error: {1}", "HotKeyHandler", System.Enum.GetName(typeof(eSAEnumerationsError), err)));
			}
			else if (iOpcode >= eSAHWEventID.SAHW_BUILD_HOT_KEY_SHORTCUT && iOpcode <= eSAHWEventID.SAHW_GENERATE_SHORTCUT_IN_START_MENU)
			{
				// The range test relies on the numeric order of eSAHWEventID. Every id from
				// SAHW_BUILD_HOT_KEY_SHORTCUT through SAHW_GENERATE_SHORTCUT_IN_START_MENU, both
				// ends included, goes to "ShortcutHandler", so any id placed between them in the
				// enum is routed here too.
				handler = GetHandler("ShortcutHandler");

				if (handler == null)
					return;

				err = handler.InvokeAction(iOpcode, pData, ref retData);

				if (err != eSAEnumerationsError.SAHW_NO_ERR)
					Log4cplus.ERROR_LogMessage(string.Format("failed to invoke action of  {0} error: {1}", "ShortcutHandler", System.Enum.GetName(typeof(eSAEnumerationsError), err)));
			}
			else
			{
				Log4cplus.ERROR_LogMessage(string.Format("Unsupported iOpcode for this device: {0}", System.Enum.GetName(typeof(eSAHWEventID), iOpcode)));
			}

			Log4cplus.DEBUG_LogMessage("Leave");
		}

		/// <summary>
		/// Takes the payload by value and forwards it to the ref overload, so a payload replaced
		/// during forwarding is not seen by this method's caller.
		/// </summary>
		public void Notify(long DeviceId, eSAHWEventID iOpcode, object pData)
		{
				Log4cplus.DEBUG_LogMessage("Enter");
				Notify(DeviceId, iOpcode, ref pData);
				Log4cplus.DEBUG_LogMessage("Leave");
		}
	}
}
