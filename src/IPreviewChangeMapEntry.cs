namespace ZenriVel.Sequence
{
    /// <summary>
    /// an entry on the preview change map
    /// </summary>
    public interface IPreviewChangeMapEntry
    {
        /// <summary>
        /// Group or prop name being mapped from
        /// </summary>
        string Name { get; }

        /// <summary>
        /// First channel of either this group or prop
        /// </summary>
        string FirstChannel { get; }

        /// <summary>
        /// Gets how this item was matched.
        /// </summary>
        PreviewChangeMatchMethod MatchMethod { get; }

        /// <summary>
        /// Gets or Sets the disposition of this change map item.
        /// </summary>
        PreviewChangeDisposition Disposition { get; set; }

        /// <summary>
        /// gets if the item was matched... either manually or by the change map script.
        /// </summary>
        bool IsMatched { get; }

        /// <summary>
        /// Count of items within this group... prop is always 0.
        /// </summary>
        int MemberCount { get; }

        /// <summary>
        /// human readable string that describes this item
        /// </summary>
        string StringDescription { get; }

        /// <summary>
        /// if this entry is a group or prop
        /// </summary>
        PreviewChangeEntryType EntryType { get; }
    }
}
