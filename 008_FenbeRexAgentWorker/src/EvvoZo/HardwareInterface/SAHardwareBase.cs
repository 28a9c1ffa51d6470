using System;

namespace EvvoZo.HardwareInterface
{
    /// <summary>
    /// HW ABSTRACT CLASS
    /// </summary>
    public abstract class SAHardwareBase : EvvoZo.HardwareInterface.SAHardwareInfc, IDisposable
    {
        // Being called one time after the invoker created an instance of the hw impl ("driver")
        // Designed to be a replacement of all non-blocking or one-time functions that were in the driver
        // constructor
        // Being called after the instance created
        /// <summary>
        /// Initialize base class
        /// </summary>
        /// <returns> true = success</returns>
        public abstract bool Init(bool bForceReload = false);

        /// <summary>
        /// Release the driver 
        /// </summary>
        /// <returns>true = success</returns>
        public abstract bool Destruct();

        /// <summary>
        /// Enable/disable the Remote Control
        /// </summary>
        /// <param name="_Enable">Enable state</param>
        /// <returns>Success</returns>
        public abstract bool EnableRCLauncher(bool _Enable);

        /// <summary>
        /// Enable/disable the WakeUp notification
        /// </summary>
        /// <param name="_Enable">Enable state</param>
        /// <returns>Success</returns>
        public abstract bool EnableBroadCastLauncher(bool _Enable);

        /// <summary>
        /// Enable/disable the Chat Launcher
        /// </summary>
        /// <param name="_Enable">Enable state</param>
        /// <returns>Success</returns>
        public abstract bool EnableChatLauncher(bool _Enable);

        /// <summary>
        /// Stop an hw driver 
        /// </summary>
        /// <returns>true = success, otherwise false</returns>
        public abstract bool StopHW();

        /// <summary>
        /// the method for cleaning up methods
        /// </summary>
        public abstract void Dispose();

    }
}
