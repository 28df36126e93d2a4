/*
 * Holds the mod's settings as static fields. The static constructor loads them from Unity
 * PlayerPrefs, and Save writes them back, with every key starting with PREFIX. The constructor
 * loads the camera values, sizes the per-axis arrays from the Axis enum, picks the joystick
 * through SetController, and then reads the axis mappings, rates and physics constants.
 * GetInputFor turns a raw joystick axis into a signed value using that axis's mapping, range,
 * invert and deadzone settings. The Set methods change one setting and call Save at once, and
 * Rewired connect and disconnect events re-run SetController.
 */
using System;
using Rewired;
using UnityEngine;

namespace QuadMod.Data
{
    public static class Preferences
    {
        public const string PREFIX = "Sync_QuadMod_";

        /// <summary>
        /// Runs once, before the first use of any member. Static field initializers run before this
        /// body, so the Default rate fields already hold their values when read below. Values
        /// loaded here also replace initializers: CameraAngle's 18 gives way to the stored value,
        /// whose default is 20.
        /// </summary>
        static Preferences()
        {
            // Both events share one handler, which re-picks the joystick by saved name whenever
            // devices change.
            ReInput.ControllerConnectedEvent += ReInputControllersChanged;
            ReInput.ControllerDisconnectedEvent += ReInputControllersChanged;

            CameraAngle = PlayerPrefs.GetFloat(PREFIX + "CameraAngle", 20f);
            CameraFov = PlayerPrefs.GetFloat(PREFIX + "CameraFov", 100f);

            // Axis has six members, so each per-axis array holds six entries and the per-axis keys
            // run from index 0 to 5.
            int count = Enum.GetValues(typeof(Axis)).Length;

            AxisIds = new int[count];
            AxisFullRange = new bool[count];
            AxisInvert = new bool[count];

            // Chooses JoystickId and loads Deadzone, Use3DMode and GamepadMode.
            SetController();

            for (int i = 0; i < count; i++)
            {
                // By default logical axis i reads raw joystick axis i, full range is on and invert
                // is off.
                AxisIds[i] = PlayerPrefs.GetInt(PREFIX + "Axis" + i, i);
                AxisFullRange[i] = PlayerPrefs.GetInt(PREFIX + "FullRange" + i, 1) == 1;
                AxisInvert[i] = PlayerPrefs.GetInt(PREFIX + "Invert" + i, 0) == 1;
            }

            // The RcRate fields load from "Rate" keys and the Rate fields from "Super" keys. Save
            // uses the same pairing, so renaming a key on only one side would lose stored values.
            RcRateP = PlayerPrefs.GetFloat(PREFIX + "RateP", DefaultRcRateP);
            RcRateR = PlayerPrefs.GetFloat(PREFIX + "RateR", DefaultRcRateR);
            RcRateY = PlayerPrefs.GetFloat(PREFIX + "RateY", DefaultRcRateY);
            
            RateP = PlayerPrefs.GetFloat(PREFIX + "SuperP", DefaultRateP);
            RateR = PlayerPrefs.GetFloat(PREFIX + "SuperR", DefaultRateR);
            RateY = PlayerPrefs.GetFloat(PREFIX + "SuperY", DefaultRateY);
            
            ExpoP = PlayerPrefs.GetFloat(PREFIX + "ExpoP", DefaultExpoP);
            ExpoR = PlayerPrefs.GetFloat(PREFIX + "ExpoR", DefaultExpoR);
            ExpoY = PlayerPrefs.GetFloat(PREFIX + "ExpoY", DefaultExpoY);

            GravityConstant = PlayerPrefs.GetFloat(PREFIX + "Gravity",  DefaultGravity);
            Mass = PlayerPrefs.GetFloat(PREFIX + "Mass", DefaultMass);
            MaxThrust = PlayerPrefs.GetFloat(PREFIX + "MaxThrust", DefaultMaxThrust);
            LiftInducedDragConstant = PlayerPrefs.GetFloat(PREFIX + "LiftInducedDrag", DefaultLiftInducedDrag);
            DragConstant = PlayerPrefs.GetFloat(PREFIX + "Drag", DefaultDrag);
            DragHorizontalCoefficient = PlayerPrefs.GetFloat(PREFIX + "HorizontalCoefficient", DefaultHorizontalCoefficient);
            DragVerticalCoefficient = PlayerPrefs.GetFloat(PREFIX + "VerticalCoefficient", DefaultVerticalCoefficient);
        }
        
        public enum Axis
        {
            Throttle,
            Yaw,
            Pitch,
            Roll,
            Reset,
            SetSpawn,
        }

        /// <summary>
        /// Indexed by the integer value of Axis. Each holds the raw axis index, the full-range flag
        /// or the invert flag for that logical axis.
        /// </summary>
        public static int[] AxisIds;
        public static bool[] AxisFullRange;
        public static bool[] AxisInvert;
        
        public static string JoystickName;
        public static int JoystickId;
        public static float Deadzone;
        public static bool Use3DMode;
        public static bool GamepadMode;

        public static float DefaultRcRateP = 1f;
        public static float DefaultRcRateR = 1f;
        public static float DefaultRcRateY = 0.9f;
        
        public static float DefaultRateP = 0.7f;
        public static float DefaultRateR = 0.7f;
        public static float DefaultRateY = 0.65f;
        
        public static float DefaultExpoP = 0.25f;
        public static float DefaultExpoR = 0.25f;
        public static float DefaultExpoY = 0.25f;
        
        public static float RcRateP;
        public static float RcRateR;
        public static float RcRateY;
        
        public static float RateP;
        public static float RateR;
        public static float RateY;
        
        public static float ExpoP;
        public static float ExpoR;
        public static float ExpoY;
        
        public static float GravityConstant;
        public static float Mass;
        public static float MaxThrust;
        public static float LiftInducedDragConstant;
        public static float DragConstant;
        public static float DragHorizontalCoefficient;
        public static float DragVerticalCoefficient;
        /// <summary>
        /// Not loaded or saved. Drone's ground effect uses these: it applies within 0.5 units of a
        /// surface, with at most 22 times the throttle as extra lift.
        /// </summary>
        public static float GroundEffectMaxHeight = 0.5f;
        public static float GroundEffectAmount = 22f;

        public static float CameraAngle = 18f;
        public static float CameraFov = 100f;
        
        public const float DefaultGravity = 12.85f;
        public const float DefaultMass = 0.75f;
        public const float DefaultMaxThrust = 35.5f;
        public const float DefaultLiftInducedDrag = 0.768f;
        public const float DefaultDrag = 2.684f;
        public const float DefaultHorizontalCoefficient = 0.0015f;
        public const float DefaultVerticalCoefficient = 0.0056f;

        /// <summary>
        /// Each Min/Max pair brackets the matching default above, for example gravity 6 ≤ 12.85 ≤
        /// 20 and mass 0.1 ≤ 0.75 ≤ 1.2.
        /// </summary>
        public const float MinGravity = 6f;
        public const float MaxGravity = 20f;
        
        public const float MinMass = 0.1f;
        public const float MaxMass = 1.2f;
        
        public const float MinMaxThrust = 5f;
        public const float MaxMaxThrust = 40f;
        
        public const float MinLiftInducedDrag = 0.5f;
        public const float MaxLiftInducedDrag = 3f;
        
        public const float MinDrag = 0.5f;
        public const float MaxDrag = 5f;
        
        public const float MinHorizontalCoefficient = 0.0001f;
        public const float MaxHorizontalCoefficient = 0.01f;
        
        public const float MinVerticalCoefficient = 0.0001f;
        public const float MaxVerticalCoefficient = 0.01f;

        /// <summary>
        /// Looks the joystick up by JoystickId on every access. When this yields null, GetInputFor
        /// returns 0.
        /// </summary>
        public static Joystick Controller => ReInput.controllers.GetJoystick(JoystickId);

        private static void SetController()
        {
            // Falls back to id 0 when no name is stored or no connected joystick has the stored
            // name. The first joystick with a matching name wins.
            JoystickId = 0;

            if (PlayerPrefs.HasKey(PREFIX + "JoystickName"))
            {
                JoystickName = PlayerPrefs.GetString(PREFIX + "JoystickName");
                foreach (Joystick joystick in ReInput.controllers.Joysticks)
                {
                    if (joystick.name == JoystickName)
                    {
                        JoystickId = joystick.id;
                        break;
                    }
                }
            }
            
            // These are re-read on every connect or disconnect event, so such an event restores
            // their last saved values.
            Deadzone = PlayerPrefs.GetFloat(PREFIX + "Deadzone", 0.008f);
            Use3DMode = PlayerPrefs.GetInt(PREFIX + "Use3DMode", 0) == 1;
            GamepadMode = PlayerPrefs.GetInt(PREFIX + "GamepadMode", 0) == 1;
        }

        public static float GetInputFor(Axis axis)
        {
            if (Controller == null)
            {
                return 0;
            }
            
            // Get the base value for the axis
            float value = Controller.GetAxisRaw(AxisIds[(int) axis]);

            // In half range the raw value is clamped to 0..1 and stretched to -1..1. Raw 0.25
            // gives -0.5, raw -0.3 clamps to 0 and gives -1, and raw 1 stays 1.
            if (!AxisFullRange[(int) axis])
            {
                float v = Mathf.Clamp01(value);
                value = -1f + v * 2f;
            }

            // Invert if that is needed
            if (AxisInvert[(int) axis])
            {
                // Inversion comes after the remap, so an inverted half-range axis turns raw 0 into
                // +1.
                value *= -1f;
            }

            // Dead zone to clear up stick noise
            if (axis != Axis.Throttle && Mathf.Abs(value) < Deadzone)
            {
                // Throttle skips the deadzone. With the default 0.008, a yaw value of 0.005
                // becomes 0 while -0.01 passes unchanged.
                value = 0f;
            }

            return value;
        }

        /// <summary>
        /// Writes each loaded setting back under the same key that the constructor or SetController
        /// reads. The ground-effect values and the Default fields are not written.
        /// </summary>
        public static void Save()
        {
            PlayerPrefs.SetFloat(PREFIX + "CameraAngle", CameraAngle);
            PlayerPrefs.SetFloat(PREFIX + "CameraFov", CameraFov);
            
            PlayerPrefs.SetFloat(PREFIX + "Deadzone", Deadzone);
            // The name is stored rather than the id, because SetController matches joysticks by
            // name when it loads.
            PlayerPrefs.SetString(PREFIX + "JoystickName", JoystickName);

            int count = Enum.GetValues(typeof(Axis)).Length;

            for (int i = 0; i < count; i++)
            {
                PlayerPrefs.SetInt(PREFIX + "Axis" + i, AxisIds[i]);
                PlayerPrefs.SetInt(PREFIX + "FullRange" + i, AxisFullRange[i] ? 1 : 0);
                PlayerPrefs.SetInt(PREFIX + "Invert" + i, AxisInvert[i] ? 1 : 0);
            }

            PlayerPrefs.SetFloat(PREFIX + "Deadzone", Deadzone);
            PlayerPrefs.SetInt(PREFIX + "Use3DMode", Use3DMode ? 1 : 0);
            PlayerPrefs.SetInt(PREFIX + "GamepadMode", GamepadMode ? 1 : 0);

            PlayerPrefs.SetFloat(PREFIX + "Gravity", GravityConstant);
            PlayerPrefs.SetFloat(PREFIX + "Mass", Mass);
            PlayerPrefs.SetFloat(PREFIX + "MaxThrust", MaxThrust);
            PlayerPrefs.SetFloat(PREFIX + "LiftInducedDrag", LiftInducedDragConstant);
            PlayerPrefs.SetFloat(PREFIX + "Drag", DragConstant);
            PlayerPrefs.SetFloat(PREFIX + "HorizontalCoefficient", DragHorizontalCoefficient);
            PlayerPrefs.SetFloat(PREFIX + "VerticalCoefficient", DragVerticalCoefficient);
            
            PlayerPrefs.SetFloat(PREFIX + "RateP", RcRateP);
            PlayerPrefs.SetFloat(PREFIX + "RateR", RcRateR);
            PlayerPrefs.SetFloat(PREFIX + "RateY", RcRateY);
            
            PlayerPrefs.SetFloat(PREFIX + "SuperP", RateP);
            PlayerPrefs.SetFloat(PREFIX + "SuperR", RateR);
            PlayerPrefs.SetFloat(PREFIX + "SuperY", RateY);
            
            PlayerPrefs.SetFloat(PREFIX + "ExpoP", ExpoP);
            PlayerPrefs.SetFloat(PREFIX + "ExpoR", ExpoR);
            PlayerPrefs.SetFloat(PREFIX + "ExpoY", ExpoY);
        }
        
        /// <summary>
        /// The event argument is ignored, and every change simply re-runs the name lookup.
        /// </summary>
        private static void ReInputControllersChanged(ControllerStatusChangedEventArgs obj)
        {
            SetController();
        }

        /// <summary>
        /// Records both id and name, then saves everything, so SetController can find the same
        /// device again by name.
        /// </summary>
        public static void SetJoystick(int id)
        {
            JoystickId = id;
            JoystickName = ReInput.controllers.GetJoystick(id).name;
            Save();
        }

        /// <summary>
        /// Takes effect on the next GetInputFor call for that axis and is persisted at once through
        /// the full Save.
        /// </summary>
        public static void SetInverted(bool value, Axis id)
        {
            AxisInvert[(int) id] = value;
            Save();
        }

        public static void SetFullRange(bool value, Axis id)
        {
            AxisFullRange[(int) id] = value;
            Save();
        }
    }
}
