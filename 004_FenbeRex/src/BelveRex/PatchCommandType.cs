/*
 * Kinds of patch command, numbered 1 for scan and 2 for remediate.
 */
namespace FenbeRex.BelveRex
{
    public enum PatchCommandType
    {
        eScan=1,
        eRemediate=2
    }
}
