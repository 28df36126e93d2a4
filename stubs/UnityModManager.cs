// Stand-in for Unity Mod Manager's types that the mod uses: the mod's entry with its manifest and
// toggle callback, and the logger, which prints.
using System;

namespace UnityModManagerNet
{
    public class UnityModManager
    {
        public class ModInfo
        {
            public string Id;
            public string AssemblyName;
            public string EntryMethod;
        }

        public class ModEntry
        {
            public readonly ModInfo Info;

            public Func<ModEntry, bool, bool> OnToggle;

            public ModEntry(ModInfo info) { Info = info; }
        }

        public static class Logger
        {
            public static void Log(string str) { Console.WriteLine("[UnityModManager] " + str); }
        }
    }
}
