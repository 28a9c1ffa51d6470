using System;
using System.Windows.Forms;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    /// <summary>
    /// The power management part of the inventory: the AC line and battery state of the system.
    /// </summary>
    class PowerManagementInventory
    {
        /// <summary>
        /// The battery life times are in seconds, -1 when unknown. When the system gives no power
        /// status the Error is set and a_pInventoryPowerManagement is null.
        /// </summary>
        public Error BuildPowerManagementInventory(ref powerManagementType a_pInventoryPowerManagement)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            try
            {
                oError = new Error();
                PowerStatus oPowerStatus = SystemInformation.PowerStatus;
                powerManagementType oPowerManagement = new powerManagementType();
                switch (oPowerStatus.PowerLineStatus)
                {
                    case PowerLineStatus.Online:
                        oPowerManagement.apmACPowerStatus = powerManagementTypeApmACPowerStatus.Online;
                        break;
                    case PowerLineStatus.Offline:
                        oPowerManagement.apmACPowerStatus = powerManagementTypeApmACPowerStatus.Offline;
                        break;
                    default:
                        oPowerManagement.apmACPowerStatus = powerManagementTypeApmACPowerStatus.Unknown;
                        break;
                }
                oPowerManagement.apmBatteryChargeStatus = ConvertChargeStatus(oPowerStatus.BatteryChargeStatus);
                // 255 is the system's "unknown" percentage.
                oPowerManagement.apmBatteryLifePercent = oPowerStatus.BatteryLifePercent > 1 ? 255 : (int)Math.Round(oPowerStatus.BatteryLifePercent * 100);
                oPowerManagement.apmBatteryLifeTime = oPowerStatus.BatteryLifeRemaining;
                oPowerManagement.apmBatteryLifeFullTime = oPowerStatus.BatteryFullLifetime;
                a_pInventoryPowerManagement = oPowerManagement;
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                a_pInventoryPowerManagement = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// The system's flags combined: charging with high, low or critical, or the single state.
        /// </summary>
        protected powerManagementTypeApmBatteryChargeStatus ConvertChargeStatus(BatteryChargeStatus a_eChargeStatus)
        {
            bool bCharging = (a_eChargeStatus & BatteryChargeStatus.Charging) != 0;
            if ((a_eChargeStatus & BatteryChargeStatus.NoSystemBattery) != 0)
            {
                return powerManagementTypeApmBatteryChargeStatus.NoBattery;
            }
            if ((a_eChargeStatus & BatteryChargeStatus.Critical) != 0)
            {
                return bCharging ? powerManagementTypeApmBatteryChargeStatus.CriticalCharging : powerManagementTypeApmBatteryChargeStatus.Critical;
            }
            if ((a_eChargeStatus & BatteryChargeStatus.Low) != 0)
            {
                return bCharging ? powerManagementTypeApmBatteryChargeStatus.LowCharging : powerManagementTypeApmBatteryChargeStatus.Low;
            }
            if ((a_eChargeStatus & BatteryChargeStatus.High) != 0)
            {
                return bCharging ? powerManagementTypeApmBatteryChargeStatus.HighCharging : powerManagementTypeApmBatteryChargeStatus.High;
            }
            return bCharging ? powerManagementTypeApmBatteryChargeStatus.Charging : powerManagementTypeApmBatteryChargeStatus.Unknown;
        }
    }
}
