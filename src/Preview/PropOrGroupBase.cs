namespace ZenriVel.Preview;

/// <summary>
/// A prop or a group of props, laid out on a buffer BufferWi pixels wide and BufferHt high.
/// </summary>
public abstract class PropOrGroupBase
{
    private int bufferWi;
    private int bufferHt;

    /// <summary>
    /// Raised when the buffer size changes.
    /// </summary>
    public event EventHandler? OnUpdate;

    public string Name { get; set; } = string.Empty;

    public int BufferWi
    {
        get => bufferWi;
        set => SetSize(ref bufferWi, value);
    }

    public int BufferHt
    {
        get => bufferHt;
        set => SetSize(ref bufferHt, value);
    }

    private void SetSize(ref int field, int value)
    {
        if (field != value)
        {
            field = value;
            OnUpdate?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>
/// Props drawn together on one buffer.
/// </summary>
public class PropGroup : PropOrGroupBase
{
    public List<PropGroupNode> NodeList { get; } = [];
}

/// <summary>
/// A node of a member prop, and where it lies in the group's buffer.
/// </summary>
public record PropGroupNode(PropClass Prop, PropNodeClass PropNode, List<Point> BufferPoints);
