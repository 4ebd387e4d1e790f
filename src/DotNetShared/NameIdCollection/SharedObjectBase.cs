namespace ZenriVel.DotNetShared.NameIdCollection;

/// <summary>
/// A named object with a unique id, saved as attributes of its own XML element.
/// </summary>
public abstract class SharedObjectBase
{
    /// <summary>
    /// A null id gets a new GUID.
    /// </summary>
    protected SharedObjectBase(string? id)
    {
        Id = id ?? Guid.NewGuid().ToString();
    }

    public string Id { get; }

    public string Name { get; set; } = string.Empty;

    public abstract void WriteXmlCollections(XmlWriter writer, RALLEREXResult result);

    public abstract string? ReadXmlCollections(XmlReader reader);
}
