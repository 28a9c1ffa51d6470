/*
 * Declares hardware operations: initialize (optionally forcing reload), tear down, stop, and
 * toggle three launchers, each returning success.
 */
namespace EvvoZo.HardwareInterface
{
    internal interface SAHardwareInfc
    {
        bool Init(bool bForceReload = false);
        bool Destruct();
        bool EnableRCLauncher(bool _Enable);
        bool EnableBroadCastLauncher(bool _Enable);
        bool EnableChatLauncher(bool _Enable);

        bool StopHW();
    }
}
