/*
 * Gives every test a fixed starting state. The axis preferences are reset and saved, the level is
 * loaded, one joystick is connected, and the mod is loaded and enabled before one frame runs. The
 * assembly-wide CollectionBehavior turns off parallel runs, because preferences, input and the
 * scene are static and shared between tests. The helper properties look objects up again on each
 * access, so a test always sees what exists after its own toggles and frames.
 */
using System;
using QuadMod;
using QuadMod.Data;
using QuadMod.UI;
using Rewired;
using UnityEngine;
using UnityModManagerNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadMod.Tests
{
    /// <summary>
    /// Starts each test as the host does: the game's level, one joystick, Main.Load and the mod
    /// toggled on; ends it toggled off with an empty scene.
    /// </summary>
    public abstract class ModTest : IDisposable
    {
        /// <summary>
        /// A fresh, non-empty GUID makes this joystick count as hardware, so it is given to the
        /// primary player.
        /// </summary>
        protected readonly Joystick Radio = new Joystick(0, "Test Radio", Guid.NewGuid(), 6);
        protected readonly UnityModManager.ModEntry Entry = new UnityModManager.ModEntry(new UnityModManager.ModInfo { Id = "QuadMod", AssemblyName = "QuadMod.dll", EntryMethod = "QuadMod.Main.Load" });

        protected ModTest()
        {
            // Axis slot i reads joystick axis i, not inverted and at full range. The tests rely on
            // yaw, pitch and roll sitting at slots 1, 2 and 3.
            for (int i = 0; i < Preferences.AxisIds.Length; i++)
            {
                Preferences.AxisIds[i] = i;
                Preferences.AxisInvert[i] = false;
                Preferences.AxisFullRange[i] = true;
            }
            Preferences.Deadzone = 0.008f;
            Preferences.Use3DMode = Preferences.GamepadMode = false;
            // Saving also writes these values to PlayerPrefs, so tests that read PlayerPrefs start
            // from them.
            Preferences.Save();

            Game.LoadLevel(0);
            ReInput.Connect(Radio);
            Main.Load(Entry);
            Entry.OnToggle(Entry, true);
            Engine.Frame();
        }

        public void Dispose()
        {
            // Running a frame after disabling lets objects removed on toggle-off go before the
            // engine is reset.
            Entry.OnToggle(Entry, false);
            Engine.Frame();
            Engine.Reset();
        }

        protected static QuadModController Controller => QuadModController.Instance;

        protected static UIController Overlay => UnityEngine.Object.FindObjectOfType<UIController>();

        protected static Transform GameCamera => UnityEngine.Object.FindObjectOfType<CameraController>()._actualCam;

        protected static Drone.Drone Quad => UnityEngine.Object.FindObjectOfType<Drone.Drone>();

        /// <summary>
        /// Paths are relative to the overlay root; a wrong path throws instead of returning null.
        /// </summary>
        protected static T Find<T>(string path) => Overlay.transform.Find(path).GetComponent<T>();

        /// <summary>
        /// The key is held for the given number of frames and released without running another
        /// frame.
        /// </summary>
        protected static void Press(KeyCode key, int frames = 1)
        {
            UnityEngine.Input.Press(key);
            Engine.Frame(frames);
            UnityEngine.Input.Release(key);
        }
    }
}
