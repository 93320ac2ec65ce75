/*
 * A Godot Node script whose ready and per-frame hooks do nothing.
 */
using Godot;

[ScriptPath("res://src/Core/CardImages.cs")]
public partial class CardImages : Node
{
    public override void _Ready()
    {
    }

    public override void _Process(double delta)
    {
    }
}
