using System.Xml.Serialization;

/// <summary>
/// The feature pack state file (Configuration\FeaturePackState.xml): one entry per feature pack,
/// enabled (1) or disabled (0).
/// </summary>
[XmlRoot("FeaturePackState")]
public class FeaturePackState
{
    [XmlElement("FeaturePack")]
    public FeaturePackStateFeaturePack[] Items;
}

/// <summary>
/// One feature pack and its state.
/// </summary>
public class FeaturePackStateFeaturePack
{
    [XmlAttribute]
    public string Name;

    [XmlAttribute]
    public int Enable;

    [XmlIgnore]
    public bool EnableSpecified;
}
