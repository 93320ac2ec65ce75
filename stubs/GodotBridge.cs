// Stand-in for the Godot 4 engine's managed bridge (namespaces Godot.Bridge and Godot.NativeInterop):
// the native side is absent, so only the script registry that the engine keeps does real work.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Godot.Bridge
{
    public class GodotDllImportResolver(IntPtr godotDllHandle)
    {
        /// <summary>Resolves the engine library to the handle that the engine passed in.</summary>
        public IntPtr OnResolveDllImport(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) =>
            libraryName == "godot" ? godotDllHandle : IntPtr.Zero;
    }

    public static class ManagedCallbacks
    {
        public static void Create(IntPtr outManagedCallbacks)
        {
        }
    }

    public static class ScriptManagerBridge
    {
        private static readonly Dictionary<string, Type> _scripts = new();

        /// <summary>Registers each GodotObject class of the assembly that has a [ScriptPath] under its path.</summary>
        public static void LookupScriptsInAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (typeof(GodotObject).IsAssignableFrom(type) && type.GetCustomAttribute<ScriptPathAttribute>() is { } script)
                {
                    _scripts[script.Path] = type;
                }
            }
        }

        /// <summary>Creates the class registered for a script path, as when a scene binds a node's script.</summary>
        public static GodotObject CreateInstance(string scriptPath) =>
            (GodotObject)Activator.CreateInstance(_scripts[scriptPath]);
    }
}

namespace Godot.NativeInterop
{
    public enum godot_bool : byte { False, True }

    public static class NativeFuncs
    {
        public static void Initialize(IntPtr unmanagedCallbacks, int unmanagedCallbacksSize)
        {
        }
    }
}
