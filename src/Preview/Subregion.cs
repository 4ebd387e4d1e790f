namespace ZenriVel.Preview;

public enum SubregionType
{
    /// <summary>
    /// The whole buffer.
    /// </summary>
    Full
}

/// <summary>
/// Which part of a prop's buffer an effect covers.
/// </summary>
public class SubregionDef
{
    public event EventHandler? Update;

    public SubregionType Type { get; private set; }

    public void SetEntireBuffer() => Set(SubregionType.Full);

    public void UpdateFrom(SubregionDef other) => Set(other.Type);

    private void Set(SubregionType type)
    {
        Type = type;
        Update?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// A subregion laid on a buffer of a given size.
/// </summary>
public class SizedSubregion
{
    /// <summary>
    /// Every subregion type so far (Full) covers the whole buffer, so the definition does not
    /// change the size.
    /// </summary>
    public SizedSubregion(int bufferWi, int bufferHt, SubregionDef def)
    {
        Width = bufferWi;
        Height = bufferHt;
    }

    public int Width { get; }

    public int Height { get; }

    public int OffsetX => 0;

    public int OffsetY => 0;

    public bool IsEnabled(int x, int y) => x >= OffsetX && x < OffsetX + Width && y >= OffsetY && y < OffsetY + Height;
}
