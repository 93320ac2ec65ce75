/*
 * Drives the example host and the mod through xUnit, one fact per behaviour: the engine entry
 * registering scripts, the mod's start hooking scenes, the intro and its touch block, the touch
 * boxes, and the click interactor. Start loads the mod and steps one frame before any scene is
 * added, because scenes added earlier get no touch handling. Track reads a scene's SpineSprite
 * through its ToString, with entries separated by commas and "(loop)" on looping ones. Time passes
 * only through Step, so every block and timer runs on the seconds each fact passes.
 */
using System;
using System.IO;
using Godot;
using Godot.Bridge;
using Godot.NativeInterop;
using Xunit;

/// <summary>One test a job. The engine stand-in has one main loop a process, so the tests stay in one class, run one at a time.</summary>
public class JobTests
{
    private const string Intro = "Intro, Idle (loop)";

    private static SceneTree Start()
    {
        var tree = new SceneTree();
        Host.LoadMod();
        tree.Step(0.1);
        return tree;
    }

    private static string Track(Node scene) => scene.GetNode("SpineSprite").ToString();

    [Fact]
    public void EngineEntryRegistersTheScriptsOnce()
    {
        Assert.Equal(godot_bool.True, Host.InitEngine());
        Assert.IsType<CardImages>(ScriptManagerBridge.CreateInstance("res://src/Core/CardImages.cs"));
        Assert.IsType<SpineClickInteractor>(ScriptManagerBridge.CreateInstance("res://src/Core/Nodes/Screens/CharacterSelect/SpineClickInteractor.cs"));

        var error = new StringWriter();
        Console.SetError(error);
        // A second call returns False and writes an InvalidOperationException to standard error
        // instead of throwing, which the StringWriter set just before captures.
        Assert.Equal(godot_bool.False, Host.InitEngine());
        Assert.Contains("InvalidOperationException", error.ToString());
    }

    [Fact]
    public void ModStartHooksOnlyNodesAddedAfterTheNextFrame()
    {
        var tree = new SceneTree();
        Host.LoadMod();
        var early = Host.Background();
        tree.Root.AddChild(early);
        tree.Step(0.1);
        Host.Press(tree, Host.Body, true);
        // early was added before the frame that finished the mod's start, so a press on its body
        // box leaves its sprite untouched.
        Assert.Equal("", Track(early));

        var late = Host.Background();
        tree.Root.AddChild(late);
        tree.Step(2.5);
        Host.Press(tree, Host.Body, true);
        Assert.Equal("Touch_Body (loop)", Track(late));
    }

    [Fact]
    public void IntroPlaysWhenShownAndBlocksTouchesUntilItsLastBlockEnds()
    {
        var tree = Start();
        var background = Host.Background();
        tree.Root.AddChild(background);
        Assert.Equal(Intro, Track(background));
        Host.Press(tree, Host.Head, true);
        Assert.Equal(Intro, Track(background));

        tree.Step(2.5);
        Host.Press(tree, Host.Head, true);
        Host.Press(tree, Host.Head, false);
        background.Visible = false;
        Assert.Equal("Idle (loop)", Track(background));
        background.Visible = true;
        Assert.Equal(Intro, Track(background));

        // Shown again 1 s into the intro: its own block runs 2.5 s from then.
        tree.Step(1);
        background.Visible = false;
        background.Visible = true;
        // This is 1.8 s after the second show, inside its 2.5 s block, though already 2.8 s after
        // the first show, so the head press is still ignored; 0.7 s more reaches 2.5 s.
        tree.Step(1.8);
        Host.Press(tree, Host.Head, true);
        Assert.Equal(Intro, Track(background));
        tree.Step(0.7);
        Host.Press(tree, Host.Head, true);
        Assert.Equal("Touch_Head (loop)", Track(background));
    }

    [Fact]
    public void TouchBoxesLoopTheirAnimationWhileHeld()
    {
        var tree = Start();
        var background = Host.Background();
        // A fourth box at the background's corner, added last and so topmost. The press at (0, 0)
        // at the end lands on it and sets Idle looping on the cleared track rather than a touch
        // animation.
        background.AddChild(new Control { Name = "Touch_Box_04", Size = new Vector2(100, 100) });
        tree.Root.AddChild(background);
        tree.Step(2.5);

        Host.Press(tree, Host.Body, true);
        Assert.Equal("Touch_Body (loop)", Track(background));
        Host.Press(tree, Host.Body, false);
        Assert.Equal("Idle (loop)", Track(background));
        Host.Press(tree, Host.Head, true, MouseButton.Right);
        Assert.Equal("Idle (loop)", Track(background));
        Host.Press(tree, Host.Head, true);
        Assert.Equal("Touch_Head (loop)", Track(background));
        Host.Press(tree, Host.Foot, true);
        Assert.Equal("Touch_Foot (loop)", Track(background));
        // Moving off the held foot box ends its touch as a release would.
        tree.Root.PushInput(new InputEventMouseMotion { Position = new Vector2(500, 500) });
        Assert.Equal("Idle (loop)", Track(background));

        ((SpineSprite)background.GetNode("SpineSprite")).Track.Clear();
        Host.Press(tree, new Vector2(0, 0), true);
        Assert.Equal("Idle (loop)", Track(background));
    }

    [Fact]
    public void ClickInteractorPlaysItsClickOnTheTarget()
    {
        var tree = Start();
        var interactor = new SpineClickInteractor();
        var card = Host.Card(interactor);
        tree.Root.AddChild(card);
        var inside = new Vector2(2000, 100);

        Host.Press(tree, inside, true);
        Host.Press(tree, inside, false);
        Assert.Equal("Click, idle (loop)", Track(card));
        ((SpineSprite)card.GetNode("SpineSprite")).Track.Clear();
        // (100, 100) is outside the card, which starts at x 1920, so nothing plays.
        Host.Press(tree, new Vector2(100, 100), true);
        Assert.Equal("", Track(card));

        interactor.Mode = SpineClickInteractor.InteractionMode.HoldToLoop;
        Host.Press(tree, inside, true);
        Assert.Equal("Click (loop)", Track(card));
        // In HoldToLoop a release away from the card still returns to idle.
        Host.Press(tree, new Vector2(100, 100), false);
        Assert.Equal("idle (loop)", Track(card));

        interactor.TargetSpineSprite = "";
        Host.Press(tree, inside, true);
        Assert.Equal("idle (loop)", Track(card));
    }
}
