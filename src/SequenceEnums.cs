namespace ZenriVel.Sequence
{
    /// <summary>
    /// How deeply the audio is analysed
    /// </summary>
    public enum AudioAnalysisLevel
    {
        /// <summary>
        /// Detail rises with value, so level &gt;= Spectrogram_Low_Res selects every spectrogram
        /// level; keep this order.
        /// </summary>
        Waveform_Only = 0,
        Spectrogram_Low_Res = 1,
        Spectrogram_Medium_Res = 2,
        Spectrogram_High_Res = 3,
    }

    /// <summary>
    /// How the audio is displayed
    /// </summary>
    public enum AudioDisplayType
    {
        Waveform = 0,
        Frequency = 1,
        Pitch = 2,
        FrequencyLog = 3,
        PitchLog = 4,
    }

    /// <summary>
    /// Order in which a chase runs
    /// </summary>
    public enum ChaseType
    {
        /// <summary>
        /// Zero, so a default-initialised ChaseType is auto.
        /// </summary>
        auto = 0,
        ByRow = 1,
        ByProp = 2,
    }

    /// <summary>
    /// Where a collection of items comes from
    /// </summary>
    public enum CollectionSource
    {
        none = 0,
        Preview = 1,
        BeatChannels = 2,
        Archive = 3,
        Loops = 4,
        Subsequences = 5,
        RgbAggregates = 6,
    }

    /// <summary>
    /// Kind of protection applied to a sequence
    /// </summary>
    public enum EncryptionType
    {
        /// <summary>
        /// Zero, so an unset EncryptionType means none.
        /// </summary>
        none = 0,
        Demo = 1,
        Protected = 2,
    }

    /// <summary>
    /// Category of a row in the item grid
    /// </summary>
    public enum GridItemCategory
    {
        /// <summary>
        /// Root is 7, not 0, so a default GridItemCategory is Item_Summary.
        /// </summary>
        Item_Summary = 0,
        Member_Groups = 1,
        Member_Props = 2,
        Channels = 3,
        Motion_Effects = 4,
        Event_Collection = 5,
        GridView_Group = 6,
        Root = 7,
    }
}
