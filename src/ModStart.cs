using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Modding;
using Mesugaki.Core;

/// <summary>
/// STS2 모딩 시스템에 의해 게임 시작 시 자동으로 호출되는 모드 진입점.
/// 에셋 로딩이나 UI 생성처럼 타이밍에 민감한 작업은 이 곳이 아닌 _Ready() 에 작성할 것.
/// </summary>
[ModInitializer("ModInit")]
public static class ModStart
{
    /// <summary>
    /// Runs once at game start; timing-sensitive work such as asset loading or UI creation belongs
    /// in _Ready().
    /// </summary>
    public static void ModInit()
    {
        GD.Print("[Mesugaki Mode] Mod Initialized");
        // Runs before PatchAll, though the hook itself only registers on a later frame.
        GlobalTouchHook.Initialize();

        var harmony = new Harmony("com.rentetor.mesugaki.mod");
        harmony.PatchAll();
    }
}
