/*
 * This is the native entry point the engine calls to start the game's managed side. It sends the
 * core API's native imports to the engine library handle, sets up native functions from the
 * unmanaged callback block, and fills the managed callback table. It then registers this
 * assembly's script classes.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Godot;
using Godot.Bridge;
using Godot.NativeInterop;
using MegaCrit.Sts2.Core.Modding;

namespace GodotPlugins.Game
{
    static class Main
    {
        [UnmanagedCallersOnly(EntryPoint = "godotsharp_game_main_init")]
        static godot_bool InitializeFromGameProject(IntPtr godotDllHandle, IntPtr outManagedCallbacks, IntPtr unmanagedCallbacks, int unmanagedCallbacksSize)
        {
            try
            {
                DllImportResolver dllImportResolver = new GodotDllImportResolver(godotDllHandle).OnResolveDllImport;
                var coreApiAssembly = typeof(GodotObject).Assembly;

                // The resolver is set before any native call, so imports in the core API assembly
                // load through the handle the engine passed.
                NativeLibrary.SetDllImportResolver(coreApiAssembly, dllImportResolver);
                NativeFuncs.Initialize(unmanagedCallbacks, unmanagedCallbacksSize);
                ManagedCallbacks.Create(outManagedCallbacks);
                ScriptManagerBridge.LookupScriptsInAssembly(typeof(Main).Assembly);

                return godot_bool.True;
            }
            catch (Exception e)
            {
                // The exception is written to stderr and returned as False, so it never escapes
                // the unmanaged caller.
                Console.Error.WriteLine(e);
                return godot_bool.False;
            }
        }
    }
}
