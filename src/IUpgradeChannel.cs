/*
 * Exposes a channel's name and whether its physical settings are complete.
 */
namespace ZenriVel.Sequence;

public interface IUpgradeChannel
{
    string Name { get; }
    bool PhysicalSettingsComplete { get; }
}
