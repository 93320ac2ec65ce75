// Starts the engine stand-in and the mod as the host does, adds the scenes, then reads mouse input
// and time from standard input and prints what both sprites play.
using System;
using Godot;
using Godot.Bridge;

var tree = new SceneTree();
Console.WriteLine($"godotsharp_game_main_init: {Host.InitEngine()}");
Host.LoadMod();
// One 0.1 s frame runs the calls queued while the mod started. Scenes added before this step stay
// without touch handling.
tree.Step(0.1);

var background = Host.Background();
// The lookup depends on the script registry that InitEngine filled. It creates the interactor as a
// scene binding its script would.
var interactor = (SpineClickInteractor)ScriptManagerBridge.CreateInstance("res://src/Core/Nodes/Screens/CharacterSelect/SpineClickInteractor.cs");
if (args.Length > 0)
{
    // An optional first argument names the mode. A name Enum.Parse can't match throws and ends the
    // program.
    interactor.Mode = Enum.Parse<SpineClickInteractor.InteractionMode>(args[0]);
}
var card = Host.Card(interactor);
tree.Root.AddChild(background);
tree.Root.AddChild(card);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Words 2 and 3 are x and y, as in "press 2000 100 right". If either fails to parse, at stays
    // null, and press, release and move fall through to the unknown command branch.
    Vector2? at = words.Length > 2 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y) ? new Vector2(x, y) : null;
    var button = words.Length > 3 && words[3] == "right" ? MouseButton.Right : MouseButton.Left;
    switch (words.Length > 0 ? words[0] : "")
    {
        case "press" or "release" when at != null:
            Host.Press(tree, at.Value, words[0] == "press", button);
            break;
        case "move" when at != null:
            tree.Root.PushInput(new InputEventMouseMotion { Position = at.Value });
            break;
        case "wait" when words.Length > 1 && double.TryParse(words[1], out double seconds):
            // Time moves in 0.1 s frames: "wait 2.5" runs 25 of them, and "wait 0.04" runs none.
            for (long frames = (long)Math.Round(seconds * 10); frames > 0; frames--)
            {
                tree.Step(0.1);
            }
            break;
        case "hide" or "show":
            background.Visible = words[0] == "show";
            break;
        default:
            Console.WriteLine($"unknown command: {line}");
            // continue skips the status line, so an unknown command prints only its error.
            continue;
    }
    Console.WriteLine($"background: {background.GetNode("SpineSprite")} | card: {card.GetNode("SpineSprite")}");
}
