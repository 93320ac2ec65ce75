/*
 * Exported Control that plays an animation on a target SpineSprite in response to the left mouse
 * button. ClickOnce plays the click animation once, then queues the looping idle. HoldToLoop loops
 * the click animation from press until release.
 */
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;

[ScriptPath("res://src/Core/Nodes/Screens/CharacterSelect/SpineClickInteractor.cs")]
public partial class SpineClickInteractor : Control
{
    public enum InteractionMode { ClickOnce, HoldToLoop }

    [Export(PropertyHint.NodeType, "SpineSprite")]
    public NodePath TargetSpineSprite { get; set; }

    [Export] public InteractionMode Mode { get; set; } = InteractionMode.ClickOnce;
    [Export] public string ClickAnimationName { get; set; } = "idle";
    [Export] public string IdleAnimationName { get; set; } = "idle";

    private bool _isHolding = false;

    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventMouseButton mouseEvent && mouseEvent.ButtonIndex == MouseButton.Left)
        {
            // _Input receives every click wherever it lands, so presses are hit-tested against
            // this control's rect by hand.
            bool isMouseOver = GetGlobalRect().HasPoint(GetGlobalMousePosition());

            // With no target path set, clicks do nothing.
            if (TargetSpineSprite != null && !TargetSpineSprite.IsEmpty)
            {
                var spineNode = GetNode(TargetSpineSprite);
                if (spineNode != null)
                {
                    var megaSprite = new MegaSprite(spineNode);
                    var animState = megaSprite.GetAnimationState();
                    
                    if (animState != null)
                    {
                        if (Mode == InteractionMode.ClickOnce)
                        {
                            // Releases are ignored in this mode, and each new press restarts the
                            // click animation.
                            if (mouseEvent.Pressed && isMouseOver)
                            {
                                animState.SetAnimation(ClickAnimationName, false);
                                animState.AddAnimation(IdleAnimationName, 0.0f, true);
                            }
                        }
                        else if (Mode == InteractionMode.HoldToLoop)
                        {
                            if (mouseEvent.Pressed && isMouseOver)
                            {
                                _isHolding = true;
                                animState.SetAnimation(ClickAnimationName, true);
                            }
                            else if (!mouseEvent.Pressed && _isHolding)
                            {
                                _isHolding = false;
                                animState.SetAnimation(IdleAnimationName, true);
                            }
                        }
                    }
                }
            }
        }
    }
}
