namespace ZenriVel.Preview;

public enum PropStringType
{
    Traditional,
    FullColorString
}

public enum PropTraditionalType
{
    SingleColor,
    MultiColor
}

/// <summary>
/// One light-show prop: its lights (nodes), how they are wired and how the preview shows them.
/// </summary>
public class PropClass : PropOrGroupBase
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string ShapeName { get; set; } = string.Empty;

    public PropStringType StringType { get; set; }

    public PropTraditionalType TraditionalType { get; set; }

    public Shape BulbShape { get; set; }

    public int PreviewBulbSize { get; set; }

    /// <summary>
    /// The colours of a traditional prop's strings; a single-colour prop has one per channel.
    /// </summary>
    public List<PropColor> TraditionalColorList { get; } = [];

    /// <summary>
    /// Channel order of an RGB prop, such as "RGB" or "GRB".
    /// </summary>
    public string RgbOrder { get; set; } = "RGB";

    public List<PropNodeClass> NodeList { get; } = [];

    public List<MotionRowDefault> MotionRowDefaults { get; } = [];

    /// <summary>
    /// One element per motion row default, with its id.
    /// </summary>
    public void WriteMotionRowDefaults(XmlWriter writer)
    {
        foreach (var motionRowDefault in MotionRowDefaults)
        {
            writer.WriteStartElement("MotionRowDefault");
            writer.WriteAttributeString("id", motionRowDefault.Id);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Gives every channel on no device the counter as its network number; returns the counter
    /// for the next prop, one more when any channel took it.
    /// </summary>
    public int SetNetworksForDeviceTypeNone(int counter)
    {
        var used = false;
        foreach (var node in NodeList)
        {
            for (var i = 0; i < node.Channels.Length; i++)
            {
                if (node.Channels[i].DeviceType == RALLEREXDeviceType.None)
                {
                    node.Channels[i].NetworkNumber = counter;
                    used = true;
                }
            }
        }

        return used ? counter + 1 : counter;
    }
}

/// <summary>
/// One light of a prop: its points in the prop's buffer, its channels and its places on screen.
/// </summary>
public class PropNodeClass
{
    public List<Point> BufferPoints { get; } = [];

    public ChannelStruct[] Channels { get; set; } = [];

    public List<ScreenCoord> ScreenCoords { get; } = [];
}

/// <summary>
/// Where one channel of a node is wired.
/// </summary>
public struct ChannelStruct
{
    public RALLEREXDeviceType DeviceType { get; set; }

    public int NetworkNumber { get; set; }

    public int UnitNumber { get; set; }

    public int Circuit { get; set; }
}

public record ScreenCoord(int ScreenX, int ScreenY, int PreviewBrightness);

public record PropColor(SKColor Color)
{
    public string XmlString => ColorUtils.ToHexARGB(Color);
}

public class MotionRowDefault
{
    /// <summary>
    /// A null guid gets a new one.
    /// </summary>
    public MotionRowDefault(string? guid = null)
    {
        Id = guid ?? Guid.NewGuid().ToString();
    }

    public string Id { get; }
}
