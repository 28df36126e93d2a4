/*
 * Drives the settings overlay as a user would. Components are found by their path under the
 * overlay, their values are set or their buttons invoked, and frames are run where the overlay
 * updates per frame. Results are read from Preferences fields, PlayerPrefs keys and displayed
 * text. Setting Toggle.isOn, Slider.value or Dropdown.value fires the change listeners at once, so
 * many checks follow without a frame. One test reloads the mod assembly in a collectible load
 * context to show that saved preferences are read back by a fresh static initialisation.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using QuadMod.Data;
using QuadMod.Input;
using QuadMod.UI.Components;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace QuadMod.Tests
{
    public class OverlayTests : ModTest
    {
        /// <summary>
        /// Each path builds on the one before, following the nesting of side panel, settings window
        /// and controls page.
        /// </summary>
        private const string Side = "Settings/SidePanel/";
        private const string Window = Side + "Settings window/";
        private const string Controls = Window + "Controls/";

        /// <summary>
        /// activeSelf reads the page's own flag, so it answers even while the whole settings panel
        /// is hidden.
        /// </summary>
        private static bool PageShown(string page) => Overlay.transform.Find(Window + page).gameObject.activeSelf;

        [Fact]
        public void MessageHidesFiveSecondsAfterTheLast()
        {
            GameObject messages = Overlay.transform.Find("Messages").gameObject;
            Assert.False(messages.activeSelf);

            Overlay.ShowMessage("first");
            Engine.Frame(200);
            // 400 frames after the first message it is still shown, so the hiding delay restarts
            // with each message; 260 frames after the second one, it has run out.
            Overlay.ShowMessage("second");
            Engine.Frame(200);
            Assert.True(messages.activeSelf);
            Assert.Equal("second", Find<Text>("Messages/MessageText").text);
            Engine.Frame(60);
            Assert.False(messages.activeSelf);
        }

        [Fact]
        public void F1ShowsOverlayFreesCursorAndPausingClosesIt()
        {
            // Opening the overlay shows and frees the cursor and turns gamepad navigation off;
            // closing it does the reverse.
            Press(KeyCode.F1);
            Assert.True(Overlay.SettingsVisible);
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.False(CustomInputModule.AllowGamepadNavigation);

            Press(KeyCode.F1);
            Assert.False(Overlay.SettingsVisible);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.True(CustomInputModule.AllowGamepadNavigation);

            Press(KeyCode.F1);
            // Activating the pause object while the overlay is open closes the overlay on the next
            // frame, and F1 then does not reopen it while paused.
            GameManagement.GameStateMachine.Instance.PauseObject.SetActive(true);
            Engine.Frame();
            Assert.False(Overlay.SettingsVisible);
            Assert.True(CustomInputModule.AllowGamepadNavigation);
            Press(KeyCode.F1);
            Assert.False(Overlay.SettingsVisible);
        }

        [Fact]
        public void SectionButtonsShowOnePageEach()
        {
            Assert.True(PageShown("Controls"));
            // The section toggles act as one group: turning one on shows its page and hides the
            // other two. The controller button shows Controls, the page shown at start.
            Find<Toggle>(Side + "SectionButtons/RatesButton").isOn = true;
            Assert.Equal(new[] { false, true, false }, new[] { PageShown("Controls"), PageShown("Rates"), PageShown("Physics") });
            Find<Toggle>(Side + "SectionButtons/PhysicsButton").isOn = true;
            Assert.Equal(new[] { false, false, true }, new[] { PageShown("Controls"), PageShown("Rates"), PageShown("Physics") });
            Find<Toggle>(Side + "SectionButtons/ControllerButton").isOn = true;
            Assert.Equal(new[] { true, false, false }, new[] { PageShown("Controls"), PageShown("Rates"), PageShown("Physics") });
        }

        [Fact]
        public void DeviceListFollowsJoysticksAndChoosingSavesByName()
        {
            Dropdown devices = Find<Dropdown>(Controls + "Device Dropdown/Dropdown");
            Assert.Equal(new[] { "Test Radio" }, devices.options.Select(o => o.text));

            Joystick second = new Joystick(1, "Second", Guid.NewGuid(), 6);
            ReInput.Connect(second);
            // Connecting adds the new joystick as option 1, and choosing it stores its name rather
            // than its id.
            devices.value = 1;
            Assert.Equal("Second", Preferences.JoystickName);
            Assert.Equal("Second", PlayerPrefs.GetString(Preferences.PREFIX + "JoystickName"));

            // The saved one stays selected, and is found again by name under a new id.
            ReInput.Disconnect(Radio);
            ReInput.Disconnect(second);
            ReInput.Connect(Radio);
            Joystick back = new Joystick(7, "Second", Guid.NewGuid(), 6);
            ReInput.Connect(back);
            Assert.Equal(new[] { "Test Radio", "Second" }, devices.options.Select(o => o.text));
            Assert.Equal(1, devices.value);
            Assert.Same(back, Preferences.Controller);
        }

        [Fact]
        public void AxisRowsShowLiveValuesAndOptionsAreSaved()
        {
            string yaw = Controls + "Control Options/Yaw Axis/";
            // Yaw is slot 1, which reads joystick axis 1 under the base mapping. F1 opens the
            // overlay, and one more frame lets the row show the live value.
            Radio.SetAxis(1, 0.5f);
            Press(KeyCode.F1);
            Engine.Frame();
            Assert.Equal("0.50", Find<Text>(yaw + "CurrentValue/Current/CurrentLabel").text);
            // With the left edge at -95, a full-range reading of 0.5 sits at 0.5 × 95 = 47.5.
            Assert.Equal(47.5f, Find<RectTransform>(yaw + "CurrentValue/Current").anchoredPosition.x, 3);

            Find<Toggle>(yaw + "Invert").isOn = true;
            Assert.True(Preferences.AxisInvert[1]);
            Assert.Equal(1, PlayerPrefs.GetInt(Preferences.PREFIX + "Invert1"));
            // Full range is already on from the base setup, so setting it on is no change; the
            // switch to off is what gets saved as 0.
            Find<Toggle>(yaw + "Full Range").isOn = true;
            Find<Toggle>(yaw + "Full Range").isOn = false;
            Assert.False(Preferences.AxisFullRange[1]);
            Assert.Equal(0, PlayerPrefs.GetInt(Preferences.PREFIX + "FullRange1"));
            // Half range reads 0.5 as 0, which a half-range row shows at its left edge.
            Engine.Frame();
            Assert.Equal(-95f, Find<RectTransform>(yaw + "CurrentValue/Current").anchoredPosition.x, 3);

            // Building the expected text with ToString keeps the check independent of the
            // culture's decimal separator.
            Find<Slider>(Controls + "Other Options/Deadzone/Slider").value = 0.1f;
            Assert.Equal(0.1f, Preferences.Deadzone);
            Assert.Equal(0.1f.ToString("N3") + "%", Find<Text>(Controls + "Other Options/Deadzone/Value").text);
            Find<Toggle>(Controls + "Other Options/Gamepad Toggle").isOn = true;
            Find<Toggle>(Controls + "Other Options/3D Mode Toggle").isOn = true;
            Assert.True(Preferences.GamepadMode && Preferences.Use3DMode);
            // The & gives 1 when both keys are stored as 1, and 0 when either is 0.
            Assert.Equal(1, PlayerPrefs.GetInt(Preferences.PREFIX + "GamepadMode") & PlayerPrefs.GetInt(Preferences.PREFIX + "Use3DMode"));
            Assert.Equal(0.1f, PlayerPrefs.GetFloat(Preferences.PREFIX + "Deadzone"));

            AxisControl roll = Overlay.transform.Find(Controls + "Control Options/Roll Axis").GetComponent<AxisControl>();
            // Calling the roll row's component directly (slot 3) writes invert on and full range
            // off to Preferences, as the toggles do.
            roll.SetAxisSettings(true, false);
            Assert.True(Preferences.AxisInvert[3]);
            Assert.False(Preferences.AxisFullRange[3]);
        }

        [Fact]
        public void AssignMapsAnAxisMovedPastThresholdAndCancelStopsIt()
        {
            string pitch = Controls + "Control Options/Pitch Axis/";
            // Pitch is slot 2; invoking the button opens the remapping panel even though the
            // overlay is not shown.
            Find<Button>(pitch + "Assign New Axis").onClick.Invoke();
            Assert.True(Overlay.transform.Find(Side + "Remapping").gameObject.activeSelf);
            Assert.Equal("Move axis to assign to Pitch", Find<Text>(Side + "Remapping/Remapping String").text);

            // Moving axis 5 to 0.2 leaves slot 2 on axis 2, while 0.3 maps it and closes the
            // panel, so the threshold lies between the two.
            Radio.SetAxis(5, 0.2f);
            Engine.Frame();
            Assert.Equal(2, Preferences.AxisIds[2]);
            Radio.SetAxis(5, 0.3f);
            Engine.Frame();
            Assert.Equal(5, Preferences.AxisIds[2]);
            Assert.Equal(5, PlayerPrefs.GetInt(Preferences.PREFIX + "Axis2"));
            Assert.False(Overlay.transform.Find(Side + "Remapping").gameObject.activeSelf);

            Find<Button>(pitch + "Assign New Axis").onClick.Invoke();
            // Cancel closes the panel, and a full move of axis 4 afterwards is ignored.
            Find<Button>(Side + "Remapping/Cancel").onClick.Invoke();
            Assert.False(Overlay.transform.Find(Side + "Remapping").gameObject.activeSelf);
            Radio.SetAxis(4, 1f);
            Engine.Frame();
            Assert.Equal(5, Preferences.AxisIds[2]);

            // Closing the menu with F1 cancels too: a stick moved while flying is not assigned.
            Press(KeyCode.F1);
            // The first F1 opened the overlay; the assignment starts here, and the second F1
            // closes the overlay before axis 3 moves.
            Find<Button>(pitch + "Assign New Axis").onClick.Invoke();
            Press(KeyCode.F1);
            Radio.SetAxis(3, 1f);
            Engine.Frame();
            Assert.Equal(5, Preferences.AxisIds[2]);
        }

        [Fact]
        public void RatesSlidersRoundSaveAndRedrawTheGraph()
        {
            const string rates = Window + "Rates/";
            Assert.Equal("Roll : 667 deg/sec", Find<Text>(rates + "Rates Graph/Info/Labels/Roll").text);
            UILineRenderer roll = Find<UILineRenderer>(rates + "Rates Graph/Graph Area/RollLine");

            // The Rate, Super and Expo sliders map to RcRateR, RateR and ExpoR. Once the frame
            // runs, 0.876 is rounded to two places, giving 0.88.
            Find<Slider>(rates + "Roll Rates/Rate/Slider").value = 0.876f;
            Find<Slider>(rates + "Roll Rates/Super/Slider").value = 0.5f;
            Find<Slider>(rates + "Roll Rates/Expo/Slider").value = 0.1f;
            Engine.Frame();

            Assert.Equal(0.88f, Find<Slider>(rates + "Roll Rates/Rate/Slider").value);
            Assert.Equal(0.88f.ToString("N2"), Find<Text>(rates + "Roll Rates/Rate/Value").text);
            Assert.Equal((0.88f, 0.5f, 0.1f), (Preferences.RcRateR, Preferences.RateR, Preferences.ExpoR));
            Assert.Equal(0.88f, PlayerPrefs.GetFloat(Preferences.PREFIX + "RateR"));
            // The graph is scaled to the pitch rate at full stick, so the roll line is drawn
            // against the pitch maximum.
            float top = DroneInput.CalculateDegSecPitch(1f);
            Assert.Equal("Roll : " + DroneInput.CalculateDegSecRoll(1f).ToString("0") + " deg/sec", Find<Text>(rates + "Rates Graph/Info/Labels/Roll").text);
            Assert.Equal(top.ToString("0"), Find<Text>(rates + "Rates Graph/Graph Scale/Top Value").text);
            // The line has 120 points, and point 0 is stick -1. Its y is 225 plus its rate divided
            // by the scale, times 225, which puts zero rate at 225.
            Assert.Equal(120, roll.Points.Length);
            Assert.Equal(225f + DroneInput.CalculateDegSecRoll(-1f) / top * 225f, roll.Points[0].y, 2);
            // Each of the 119 segments between neighbouring points adds four vertices, and the
            // first vertex lies 1.5 from point 0.
            Assert.Equal(119 * 4, roll.LastVertexHelper.currentVertCount);
            UIVertex corner = new UIVertex();
            roll.LastVertexHelper.PopulateUIVertex(ref corner, 0);
            Assert.Equal(1.5f, (corner.position - (Vector3)roll.Points[0]).magnitude, 3);

            // Reset restores 1, 0.7 and 0.25, moves the slider back, redraws the label and saves
            // the default rate.
            Find<Button>(rates + "Rates Graph/Info/Reset To Defaults").onClick.Invoke();
            Assert.Equal((1f, 0.7f, 0.25f), (Preferences.RcRateR, Preferences.RateR, Preferences.ExpoR));
            Assert.Equal(1f, Find<Slider>(rates + "Roll Rates/Rate/Slider").value);
            Assert.Equal("Roll : 667 deg/sec", Find<Text>(rates + "Rates Graph/Info/Labels/Roll").text);
            Assert.Equal(1f, PlayerPrefs.GetFloat(Preferences.PREFIX + "RateR"));
        }

        [Fact]
        public void PhysicsSlidersKeepRangesShowFormatsAndReset()
        {
            const string physics = Window + "Physics/";
            Assert.Equal("750g", Find<Text>(physics + "Mass/Value").text);

            // A mass of 0.5 is shown as 500g; a gravity of 30 is past the slider's range and is
            // held to 20.
            Find<Slider>(physics + "Mass/Slider").value = 0.5f;
            Find<Slider>(physics + "Gravity/Slider").value = 30f;
            Assert.Equal("500g", Find<Text>(physics + "Mass/Value").text);
            Assert.Equal(0.5f, Preferences.Mass);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat(Preferences.PREFIX + "Mass"));
            Assert.Equal(20f, Preferences.GravityConstant);
            Assert.Equal(20f.ToString("0.00"), Find<Text>(physics + "Gravity/Value").text);

            // Reset puts the defaults back, shows mass as 750g again and saves them.
            Find<Button>(physics + "Reset To Defaults").onClick.Invoke();
            Assert.Equal(Preferences.DefaultMass, Preferences.Mass);
            Assert.Equal(Preferences.DefaultGravity, Preferences.GravityConstant);
            Assert.Equal("750g", Find<Text>(physics + "Mass/Value").text);
            Assert.Equal(Preferences.DefaultGravity, PlayerPrefs.GetFloat(Preferences.PREFIX + "Gravity"));
        }

        [Fact]
        public void SaveWritesEveryValueWhereLoadingReadsIt()
        {
            // Each value is set, joystick 0 is chosen as the saved device, and the 21 values are
            // read into one array.
            Preferences.CameraAngle = 31f;
            Preferences.CameraFov = 111f;
            Preferences.Deadzone = 0.05f;
            Preferences.AxisIds[3] = 5;
            Preferences.AxisFullRange[3] = false;
            Preferences.AxisInvert[3] = true;
            Preferences.Use3DMode = Preferences.GamepadMode = true;
            Preferences.RcRateP = 1.1f; Preferences.RcRateR = 1.2f; Preferences.RcRateY = 1.3f;
            Preferences.RateP = 0.1f; Preferences.RateR = 0.2f; Preferences.RateY = 0.3f;
            Preferences.ExpoP = 0.4f; Preferences.ExpoR = 0.5f; Preferences.ExpoY = 0.6f;
            Preferences.GravityConstant = 9f; Preferences.Mass = 0.9f; Preferences.MaxThrust = 30f;
            Preferences.LiftInducedDragConstant = 1.5f; Preferences.DragConstant = 3f;
            Preferences.DragHorizontalCoefficient = 0.002f; Preferences.DragVerticalCoefficient = 0.003f;
            Preferences.SetJoystick(0);
            float[] saved = Values(typeof(Preferences));

            // Loading again, as at the next start, reads back every value.
            (float[] loadedValues, (int, bool, bool) axis, object joystickName) = LoadAtNextStart(out WeakReference nextStart);
            // The load context is collected only once nothing references the copy; up to ten
            // collections are run until the weak reference dies.
            for (int i = 0; nextStart.IsAlive && i < 10; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Assert.False(nextStart.IsAlive);
            // The base constructor sets neither rates nor physics, so these resets return them to
            // defaults for later tests.
            Find<Button>(Window + "Rates/Rates Graph/Info/Reset To Defaults").onClick.Invoke();
            Find<Button>(Window + "Physics/Reset To Defaults").onClick.Invoke();

            Assert.Equal(saved, loadedValues);
            Assert.Equal((5, false, true), axis);
            Assert.Equal("Test Radio", joystickName);
        }

        // A fresh copy of the mod runs its static constructor; the stand-ins, and so PlayerPrefs,
        // stay shared. The copy is unhooked and unloaded, as Harmony, meeting two copies, may
        // patch from the wrong one.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static (float[], (int, bool, bool), object) LoadAtNextStart(out WeakReference context)
        {
            // A collectible context; outside this method, the only reference to it is the weak one
            // handed back.
            AssemblyLoadContext nextStart = new AssemblyLoadContext("next start", true);
            context = new WeakReference(nextStart);
            // The copy is loaded from the same file. Its Preferences type runs its own static
            // initialisation, reading the shared PlayerPrefs, when its fields are read below.
            Type loaded = nextStart.LoadFromAssemblyPath(typeof(Preferences).Assembly.Location).GetType(typeof(Preferences).FullName);
            Func<string, object> field = name => loaded.GetField(name).GetValue(null);
            (float[], (int, bool, bool), object) loadedValues = (Values(loaded), (((int[]) field("AxisIds"))[3], ((bool[]) field("AxisFullRange"))[3], ((bool[]) field("AxisInvert"))[3]), field("JoystickName"));

            // The copy's static handler is subscribed to ReInput's connect and disconnect events.
            // A delegate for the same static method compares equal, so removing it drops that
            // subscription, which would otherwise keep the copy from unloading.
            Action<ControllerStatusChangedEventArgs> handler = loaded.GetMethod("ReInputControllersChanged", BindingFlags.NonPublic | BindingFlags.Static).CreateDelegate<Action<ControllerStatusChangedEventArgs>>();
            ReInput.ControllerConnectedEvent -= handler;
            ReInput.ControllerDisconnectedEvent -= handler;
            nextStart.Unload();
            return loadedValues;
        }

        /// <summary>
        /// Reads the 21 named static fields from either copy of Preferences. Convert.ToSingle turns
        /// the two flags into 1 or 0, so all values compare in one float array.
        /// </summary>
        private static float[] Values(Type preferences)
        {
            string[] names = {
                "CameraAngle", "CameraFov", "Deadzone", "Use3DMode", "GamepadMode",
                "RcRateP", "RcRateR", "RcRateY", "RateP", "RateR", "RateY", "ExpoP", "ExpoR", "ExpoY",
                "GravityConstant", "Mass", "MaxThrust", "LiftInducedDragConstant", "DragConstant",
                "DragHorizontalCoefficient", "DragVerticalCoefficient"
            };
            return names.Select(name => Convert.ToSingle(preferences.GetField(name).GetValue(null))).ToArray();
        }

        [Fact]
        public void HeaderButtonsOpenTheLinks()
        {
            // Console output is redirected while both header buttons are clicked, and the text
            // written is searched for each button's address.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            Find<Button>(Side + "Header/YouTubeButton").onClick.Invoke();
            Find<Button>(Side + "Header/InstagramButton").onClick.Invoke();
            Console.SetOut(console);

            Assert.Contains("https://www.youtube.com/examplepilot", output.ToString());
            Assert.Contains("https://www.instagram.com/examplepilot", output.ToString());
        }
    }
}
