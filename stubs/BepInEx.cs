// Stand-in for BepInEx, the game's mod loader: the plug-in base class and its attributes.
using System;

namespace BepInEx
{
    public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        /// <summary>
        /// Drops both arguments, unlike BepInEx, which keeps the GUID and flags.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }
}
