/*
 * Read-only view of a sequence file's metadata: its name, encryption and animation state, linked
 * preview and preview revisions, media file, length in centiseconds, last write time and load
 * result.
 */
using ZenriVel.DotNetShared;
using ZenriVel.Preview;

namespace ZenriVel.Sequence;

public interface ISequenceInfo
{
    string Filename { get; }
    bool IsEncrypted { get; }
    bool IsAnimation { get; }
    string PreviewId { get; }
    PreviewClass? Preview { get; }
    int PreviewRevision { get; }
    int PreviewRevisionForPlayback { get; }
    string MediaFile { get; }
    int TotalCentiseconds { get; }
    DateTime LastWriteTimeUtc { get; }
    RALLEREXResult Result { get; }
}
