/// <summary>
/// An activity log record, posted as XML to the activityLogEntry servlet.
/// </summary>
public class activityLogEntry
{
    public string AssetId;
    public string AccountId;
    public string Description;
    public int ProtocolVersion;
    public string Type;
}
