using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZenriVel.Sequence;

/// <summary>
/// What the whole library shares.
/// </summary>
public static class Global
{
    /// <summary>
    /// The program's logger factory, or one that discards everything when it gave none.
    /// </summary>
    public static ILoggerFactory LogFactory => LogUtils.Instance.LogFactory ?? NullLoggerFactory.Instance;

    public static ImageCache ImageCache { get; } = new();
}
