// Stand-in for the Spine runtime's SpineSprite node: it draws nothing and keeps its track's entries.
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class SpineSprite : Node
{
    /// <summary>The entries of track 0, the playing one first.</summary>
    public readonly List<(string Name, float Delay, bool Loop)> Track = new();

    public override string ToString() =>
        string.Join(", ", Track.Select(entry => entry.Name + (entry.Loop ? " (loop)" : "")));
}
