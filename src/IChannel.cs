using ZenriVel.DotNetShared;
using ChannelEffectEnum = ZenriVel.Sequence.SuperStar.RallerexEffect;

namespace ZenriVel.Sequence
{
    /// <summary>
    /// All sequence channel types and IChannel methods
    /// </summary>
    public interface IChannel
    {
        /// <summary>
        /// True if this is an RGB channel
        /// </summary>
        bool IsRgbChannel { get; }

        /// <summary>
        /// Effect shortcut to ChannelClass.EventCount
        /// </summary>
        int EventCount { get; }

        /// <summary>
        /// Returns the preview color of this channel.
        /// </summary>
        SkiaSharp.SKColor ChannelColor { get; }

        /// <summary>
        /// Gets information about a channel event
        /// </summary>
        /// <param name="eventIndex">Index of the event</param>
        /// <param name="startCSec">starting position in centiseconds</param>
        /// <param name="endCSec">ending position in centiseconds</param>
        /// <param name="startIntensity">default starting intensity.  could be overridden by an active level slider</param>
        /// <param name="endIntensity">default ending intensity.  could be overridden by an active level slider</param>
        /// <param name="effect">effect</param>
        /// <exception cref="IndexOutOfRangeException"></exception>
        void GetEvent(int eventIndex, out int startCSec, out int endCSec, out int startIntensity, out int endIntensity, out ChannelEffectEnum effect);

        /// <summary>
        /// Returns the index of an existing event that matches the requested starting and ending time.
        /// </summary>
        /// <param name="startCSec">starting position in centiseconds</param>
        /// <param name="endCSec">ending position in centiseconds</param>
        /// <returns>index of the exact match.  -1 if no exact match was found</returns>
        int FindEventIndex(int startCSec, int endCSec);

        /// <summary>
        /// Returns the index of the closest event that is inside the range provided here.
        /// </summary>
        /// <param name="startCSec">starting position in centiseconds to search within</param>
        /// <param name="endCSec">ending position in centiseconds to search within</param>
        /// <returns>index of the event. -1 if no event was found within that time frame</returns>
        int FindEventIndexInside(int startCSec, int endCSec);
    }
}
