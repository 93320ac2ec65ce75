// Stands in for the host game: the engine's call of the entry point, the mod loader's start of the
// mod, and the scenes, built in code as their scene files would hold them.
using System;
using System.Reflection;
using Godot;
using Godot.NativeInterop;
using MegaCrit.Sts2.Core.Modding;

public static class Host
{
    public static readonly Assembly Mod = Assembly.Load("Mod");

    /// <summary>The top left corners of the background's touch boxes.</summary>
    public static readonly Vector2 Body = new(810, 400), Foot = new(810, 850), Head = new(860, 150);

    /// <summary>Calls godotsharp_game_main_init through its function pointer, as the engine does.</summary>
    public static unsafe godot_bool InitEngine()
    {
        var main = Mod.GetType("GodotPlugins.Game.Main").GetMethod("InitializeFromGameProject", BindingFlags.Static | BindingFlags.NonPublic);
        var init = (delegate* unmanaged<IntPtr, IntPtr, IntPtr, int, godot_bool>)main.MethodHandle.GetFunctionPointer();
        return init(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0);
    }

    /// <summary>Finds the class with [ModInitializer] and calls the method that it names.</summary>
    public static void LoadMod()
    {
        foreach (var type in Mod.GetTypes())
        {
            if (type.GetCustomAttribute<ModInitializerAttribute>() is { } initializer)
            {
                type.GetMethod(initializer.MethodName).Invoke(null, null);
            }
        }
    }

    /// <summary>Control_Regent: the animated background with its body, foot and head boxes.</summary>
    public static Control Background()
    {
        var background = new Control { Name = "Control_Regent", Size = new Vector2(1920, 1080) };
        background.AddChild(new SpineSprite { Name = "SpineSprite" });
        background.AddChild(new Control { Name = "Touch_Box_01", Position = Body, Size = new Vector2(300, 400) });
        background.AddChild(new Control { Name = "Touch_Box_02", Position = Foot, Size = new Vector2(300, 200) });
        background.AddChild(new Control { Name = "Touch_Box_03", Position = Head, Size = new Vector2(200, 200) });
        return background;
    }

    /// <summary>A Control beside the background, at (1920, 0) sized 400 x 600, with its own sprite and the interactor over it.</summary>
    public static Control Card(SpineClickInteractor interactor)
    {
        var card = new Control { Name = "Card", Position = new Vector2(1920, 0), Size = new Vector2(400, 600) };
        card.AddChild(new SpineSprite { Name = "SpineSprite" });
        interactor.Size = card.Size;
        interactor.TargetSpineSprite = "../SpineSprite";
        interactor.ClickAnimationName = "Click";
        card.AddChild(interactor);
        return card;
    }

    /// <summary>A mouse button pressed or released at a point, pushed into the root viewport.</summary>
    public static void Press(SceneTree tree, Vector2 at, bool pressed, MouseButton button = MouseButton.Left) =>
        tree.Root.PushInput(new InputEventMouseButton { Position = at, Pressed = pressed, ButtonIndex = button });
}
