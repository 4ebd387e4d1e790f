using ZenriVel.DotNetShared;
using ZenriVel.Preview;

namespace ZenriVel.Sequence
{
    /// <summary>
    /// Exposed methods of the sequence.  Most of these are read-only
    /// </summary>
    public interface ISequenceClass
    {
        /// <summary>
        /// Sequence length in centiseconds
        /// </summary>
        int TotalCentiseconds { get; }

        /// <summary>
        /// sequence length in ticks
        /// </summary>
        int TotalTicks { get; }

        /// <summary>
        /// Undo redo manager for the sequence
        /// </summary>
        UndoRedoManager UndoRedo { get; }

        /// <summary>
        /// Unit is not stated here; the sequence exposes both centiseconds and ticks, so confirm
        /// which one this delta uses before comparing.
        /// </summary>
        int MergeEffectsDelta { get; }

        /// <summary>
        /// Only getters are exposed here, so this flag cannot be set through ISequenceClass.
        /// </summary>
        bool SplitRGB { get; }

        /// <summary>
        /// Read alongside SplitRGB; the interface states no rule tying the two, so do not assume
        /// one implies the other.
        /// </summary>
        SequenceItemRgbComponents RgbChildren { get; }

        /// <summary>
        /// Logic about the preview from the sequence
        /// </summary>
        PreviewClass Preview { get; }

        /// <summary>
        /// Name of the author of this sequence
        /// </summary>
        string Author { get; }

        /// <summary>
        /// sequence creation date
        /// </summary>
        string CreatedAt { get; }

        /// <summary>
        /// Command key for this sequence, used for sequence interactions via command-line
        /// </summary>
        string CommandKey { get; }

        /// <summary>
        /// Person who last saved this sequence
        /// </summary>
        string ModifiedBy { get; }

        /// <summary>
        /// INFO TAG:  Music Album
        /// </summary>
        string MusicAlbum { get; }

        /// <summary>
        /// INFO TAG:  music artist
        /// </summary>
        string MusicArtist { get; }

        /// <summary>
        /// INFO TAG:  music title
        /// </summary>
        string MusicTitle { get; }

        /// <summary>
        /// If this is an animation
        /// </summary>
        bool IsAnimation { get; }

        /// <summary>
        /// If this sequence requires a license key to be encrypted
        /// </summary>
        bool IsEncrypted { get; }
        /// <summary>
        /// Ensures that the passed string is a valid GUID or if its null generates a GUID and returns that
        /// </summary>
        /// <param name="collectionId"></param>
        public string CheckCollectionId(string collectionId);
    }
}
