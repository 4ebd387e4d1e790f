using ZenriVel.DotNetShared;

namespace ZenriVel.Sequence
{
    /// <summary>
    /// Information about an item within a group or preview changemap
    /// </summary>
    public interface INetworkInfo
    {
        /// <summary>
        /// Gets if this entity belongs to a RALLEREX unit
        /// </summary>
        bool IsRALLEREX { get; }

        /// <summary>
        /// gets if this is a DMX object
        /// </summary>
        bool IsDMX { get; }

        /// <summary>
        /// Device name... could be a controller name or DMX universe name
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// RALLEREX Network number 1-4 or 0 if not applicable
        /// </summary>
        int NetworkNumber { get; }

        /// <summary>
        /// Undocumented flag; this contract ties it to neither IsRALLEREX, IsDMX nor DeviceType, so
        /// treat it as independent of them.
        /// </summary>
        bool HasMotionEffects { get; }

        /// <summary>
        /// device type
        /// </summary>
        RALLEREXDeviceType DeviceType { get; }
    }
}
