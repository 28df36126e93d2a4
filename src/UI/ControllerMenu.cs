/*
 * Builds the controller settings panel: a joystick dropdown, six AxisControl rows, a deadzone
 * slider and gamepad and 3D-mode toggles. Every widget change writes its Preferences field and
 * saves at once. Init applies the initial values without notification, so setting up the panel
 * triggers no save. The dropdown is rebuilt whenever Rewired reports a controller connected or
 * disconnected, and Update shows each axis's live input.
 */
using QuadMod.Data;
using QuadMod.UI.Components;
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuadMod.UI {
    public class ControllerMenu : MonoBehaviour
    {
        private Dropdown _deviceDropdown;
        private AxisControl[] _axisControls;
        private Slider _deadzoneSlider;
        private Text _deadzoneValue;
        private Toggle _use3DToggle;
        private Toggle _gamepadToggle;

        /// <summary>
        /// Must run before Update, which reads _axisControls. OnDestroy undoes both event
        /// subscriptions.
        /// </summary>
        public void Init(UIController uiController) {
            ReInput.ControllerConnectedEvent += ReProcessControllers;
            ReInput.ControllerDisconnectedEvent += ReProcessControllers;

            _deviceDropdown = transform.Find("Device Dropdown/Dropdown").GetComponent<Dropdown>();
            SetupDeviceDropdown();
            _deviceDropdown.onValueChanged.AddListener(ChangeController);

            _axisControls = new AxisControl[6];
            // The path order must match Preferences.Axis by index: index 0, Throttle Axis, becomes
            // (Preferences.Axis)0, and so on through index 5, Set Spawn Axis.
            string[] axisPaths = new string[] { "Throttle Axis", "Yaw Axis", "Pitch Axis", "Roll Axis", "Switches/Reset Axis", "Switches/Set Spawn Axis"  };
            
            for (int i = 0; i < _axisControls.Length; i++)
            {
                _axisControls[i] = transform.Find("Control Options/" + axisPaths[i]).gameObject.AddComponent<AxisControl>();
                _axisControls[i].Init((Preferences.Axis)i, uiController);
            }

            _deadzoneSlider = transform.Find("Other Options/Deadzone/Slider").GetComponent<Slider>();
            _deadzoneSlider.onValueChanged.AddListener(ChangeDeadzone);
            // The listener is already attached, so the initial value is set without notification
            // to avoid saving during Init.
            _deadzoneSlider.SetValueWithoutNotify(Preferences.Deadzone);
            _deadzoneValue = transform.Find("Other Options/Deadzone/Value").GetComponent<Text>();
            // Shown with three decimals and a percent sign; for example, 0.05 is shown as
            // "0.050%".
            _deadzoneValue.text = Preferences.Deadzone.ToString("N3") + "%";

            _gamepadToggle = transform.Find("Other Options/Gamepad Toggle").GetComponent<Toggle>();
            _gamepadToggle.onValueChanged.AddListener(ToggleGamepad);
            _gamepadToggle.SetIsOnWithoutNotify(Preferences.GamepadMode);

            _use3DToggle = transform.Find("Other Options/3D Mode Toggle").GetComponent<Toggle>();
            _use3DToggle.onValueChanged.AddListener(Toggle3D);
            _use3DToggle.SetIsOnWithoutNotify(Preferences.Use3DMode);
        }

        private void Toggle3D(bool value) {
            Preferences.Use3DMode = value;
            Preferences.Save();
        }

        private void ToggleGamepad(bool value) {
            Preferences.GamepadMode = value;
            Preferences.Save();
        }

        private void ChangeDeadzone(float deadzoneValue) {
            Preferences.Deadzone = deadzoneValue;
            Preferences.Save();
            _deadzoneValue.text = Preferences.Deadzone.ToString("N3") + "%";
        }

        void Update()
        {
            for (int i = 0; i < _axisControls.Length; i++)
            {
                // Each frame, every axis row receives the current input for its axis id.
                _axisControls[i].SetCurrent(Preferences.GetInputFor(_axisControls[i]._id));
            }
        }

        private void ChangeController(int id) {
            // The dropdown index is passed straight to Preferences.SetJoystick, so it relies on
            // the options keeping the order of ReInput.controllers.Joysticks.
            Preferences.SetJoystick(id);
            Preferences.Save();
        }

        private void OnDestroy()
        {
            ReInput.ControllerConnectedEvent -= ReProcessControllers;
            ReInput.ControllerDisconnectedEvent -= ReProcessControllers;
        }

        private void ReProcessControllers(ControllerStatusChangedEventArgs obj)
        {
            SetupDeviceDropdown();
        }

        /// <summary>
        /// Rebuilds the options from the connected joystick names and selects the one whose text
        /// equals the saved JoystickName. If several match, the last one wins. If none match, no
        /// selection is made here.
        /// </summary>
        private void SetupDeviceDropdown() {
            _deviceDropdown.ClearOptions();
            List<string> deviceNames = new List<string>();
            foreach (Joystick joystick in ReInput.controllers.Joysticks)
            {
                deviceNames.Add(joystick.name);
            }
            _deviceDropdown.AddOptions(deviceNames);

            for (int i = 0; i < _deviceDropdown.options.Count; i++)
            {
                if (Preferences.JoystickName == _deviceDropdown.options[i].text)
                {
                    _deviceDropdown.SetValueWithoutNotify(i);
                }
            }
        }
    }
}
