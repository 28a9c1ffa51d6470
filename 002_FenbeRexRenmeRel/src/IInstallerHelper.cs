/*
 * Declares the serial check contract, returning 1 on acceptance, 0 otherwise.
 */
namespace FenbeRex.RenmeRel
{
    public interface IInstallerHelper
    {
        int check_serial(string AccountID, string Serial, string sURL, string ProxyURL, string ProxyPort);
    }
}
