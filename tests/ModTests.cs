/*
 * Checks the mod's lifecycle. Enabling patches four camera methods once each, installs
 * CustomInputModule as the only input module and loads one asset bundle. Enabling again changes
 * nothing. Disabling removes the patches, the controller, the overlay and the bundles, and
 * enabling once more builds a new controller. Other tests check that a second controller removes
 * itself and how connected joysticks are assigned to players.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using QuadMod.UI;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace QuadMod.Tests
{
    public class ModTests : ModTest
    {
        /// <summary>
        /// Counts the Harmony prefixes on the named method, giving 0 when Harmony has no patch info
        /// for it.
        /// </summary>
        private static int Prefixes(Type type, string method)
        {
            return Harmony.GetPatchInfo(AccessTools.Method(type, method))?.Prefixes.Count ?? 0;
        }

        private static int[] CameraPrefixes()
        {
            // The order is fixed so results compare element by element with literal arrays.
            return new[] {
                Prefixes(typeof(CameraController), "NewFixedUpdateCameraCode"),
                Prefixes(typeof(CameraController), "NewUpdateCameraCode"),
                Prefixes(typeof(CameraController), "MoveCameraToPlayerFixedUpdate"),
                Prefixes(typeof(ReplayEditor.ReplayCameraController), "Update")
            };
        }

        [Fact]
        public void TogglingOnAndOffPatchesBuildsAndRemovesEverything()
        {
            QuadModController first = Controller;
            Assert.Equal(new[] { 1, 1, 1, 1 }, CameraPrefixes());
            Assert.IsType<CustomInputModule>(Assert.Single(EventSystem.current.GetComponents<BaseInputModule>()));
            Assert.False(Overlay.SettingsVisible);
            Assert.Single(AssetBundle.GetAllLoadedAssetBundles());

            Entry.OnToggle(Entry, true);
            Engine.Frame();
            Assert.Same(first, Controller);
            Assert.Equal(new[] { 1, 1, 1, 1 }, CameraPrefixes());

            Entry.OnToggle(Entry, false);
            Engine.Frame();
            // Assert.True with == is used because Unity's == reports a destroyed object as null,
            // which Assert.Null would not see.
            Assert.True(Controller == null);
            Assert.True(Overlay == null);
            Assert.Empty(AssetBundle.GetAllLoadedAssetBundles());
            Assert.Equal(new[] { 0, 0, 0, 0 }, CameraPrefixes());

            // Console output is captured only around the re-enable, so the layer listing written
            // then can be checked.
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            Entry.OnToggle(Entry, true);
            Console.SetOut(console);
            Engine.Frame();
            Assert.Contains("Layer 0 : Default", log.ToString());
            Assert.True(Controller != null && Controller != first);
            Assert.False(Overlay.SettingsVisible);
            Assert.Equal(new[] { 1, 1, 1, 1 }, CameraPrefixes());
        }

        [Fact]
        public void SecondControllerDestroysItself()
        {
            GameObject second = new GameObject("Second", typeof(QuadModController));

            // No frame has run, yet the added controller is already gone, while the first one and
            // the single input module stay.
            Assert.True(second == null);
            Assert.True(Controller != null);
            Assert.Single(EventSystem.current.GetComponents<BaseInputModule>());
        }

        [Fact]
        public void JoysticksWithHardwareGuidGoToPrimaryPlayerOthersToNone()
        {
            Joystick unknown = new Joystick(1, "Unknown", Guid.Empty, 2);
            Joystick pad = new Joystick(2, "Pad", Guid.NewGuid(), 4);
            ReInput.Connect(unknown);
            ReInput.Connect(pad);

            // The joystick with an empty GUID goes to no player; the other two keep their
            // connection order.
            Assert.Equal(new Controller[] { Radio, pad }, RewiredInput.PrimaryPlayer.controllers.Controllers);
            Assert.DoesNotContain(ReInput.players.AllPlayers, p => p.controllers.Controllers.Contains(unknown));
        }
    }
}
