/*
 * Keeps a tree of sketch groups, each holding sketch paths, as a parameter and round-trips it
 * through a '~'-separated string. FromString rebuilds Model from scratch and raises NewEffect.
 * ToString walks the same tree through GetGroupsAndPaths to produce the matching string. UsesAudio
 * is true when any group reports audio use.
 */
using System;
using System.Linq;
using ZenriVel.DotNetShared.TreeViewAdvModel;

namespace ZenriVel.Sequence.MotionEffects;

public class ParmSketch : IParm
{
    const char PathSeparator = '~';
    private bool enabled = true;

    public TreeModel Model { get; } = new();

    /// <summary>
    /// Only root nodes of type SketchGroup count; other node types are skipped.
    /// </summary>
    public IEnumerable<SketchGroup> GroupNodes => this.Model.Root.Nodes.OfType<SketchGroup>();

    public event EventHandler? IsEnabledChanged;
    public event EventHandler? NewEffect;

    public bool IsEnabled
    {
        get => this.enabled;
        set
        {
            if (this.enabled == value)
            {
                return;
            }

            this.enabled = value;
            this.IsEnabledChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool UsesAudio => this.GroupNodes.Any(g => g.UsesAudio);

    /// <summary>
    /// Empties the tree without raising any event.
    /// </summary>
    public void ResetParms()
    {
        this.Model.Root.Nodes.Clear();
    }

    public void FromString(string stringValue)
    {
        var pathAndGroup = stringValue.Split(PathSeparator);

        this.Model.Root.Nodes.Clear();
        SketchGroup? curGroup = null;

        // Each entry is one prefix letter followed by its payload: G for a group, then P for each
        // of that group's paths. Entries of one character or less and unknown prefixes are
        // ignored.
        foreach (var s1 in pathAndGroup)
        {
            if (s1.Length <= 1)
            {
                continue;
            }
            var prefix = s1[0];
            var pathOrGroupStr = s1[1..];
            switch (prefix)
            {
                case 'G':
                    {
                        curGroup = SketchGroup.FromString(pathOrGroupStr);
                        this.Model.Root.Nodes.Add(curGroup);
                    }
                    break;

                case 'P':
                    {
                        // A path goes into the most recent group; a path before any group, or one
                        // that SketchPath.TryParse rejects, is dropped.
                        if (curGroup != null && SketchPath.TryParse(pathOrGroupStr, out var path))
                        {
                            curGroup.Nodes.Add(path);
                        }
                    }
                    break;
            }
        }
        // Raised once after the whole tree is rebuilt, not per node.
        this.NewEffect?.Invoke(this, EventArgs.Empty);
    }

    public override string ToString()
    {
        return string.Join(PathSeparator, GetGroupsAndPaths());
    }

    /// <summary>
    /// Yields each group's string with a G prefix, followed by each of its paths with a P prefix,
    /// which is the order FromString needs to attach paths to the right group.
    /// </summary>
    IEnumerable<string> GetGroupsAndPaths()
    {
        foreach(var groupNode in this.Model.Root.Nodes.OfType<SketchGroup>())
        {
            yield return "G" + groupNode;
            foreach(var path in groupNode.Nodes.OfType<SketchPath>())
            {
                yield return "P" + path;
            }
        }
    }
}
