// Stand-in for the host game's types that the mod uses: its mod-loader attribute, and its binding
// of the Spine runtime's SpineSprite node.
using System;
using Godot;

namespace MegaCrit.Sts2.Core.Modding
{
    /// <summary>Marks the mod's entry class; the host calls the named static method.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModInitializerAttribute(string methodName) : Attribute
    {
        public string MethodName { get; } = methodName;
    }
}

namespace MegaCrit.Sts2.Core.Bindings.MegaSpine
{
    public class MegaSprite(Node node)
    {
        /// <summary>Null for a node that is not a SpineSprite.</summary>
        public MegaAnimationState GetAnimationState() => node is SpineSprite sprite ? new MegaAnimationState(sprite) : null;
    }

    public class MegaAnimationState(SpineSprite sprite)
    {
        public void SetAnimation(string name, bool loop)
        {
            sprite.Track.Clear();
            AddAnimation(name, 0, loop);
        }

        public void AddAnimation(string name, float delay, bool loop) => sprite.Track.Add((name, delay, loop));
    }
}
