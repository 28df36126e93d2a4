/*
 * Drives one axis row of the controller settings. The row has a live marker for the axis value, a
 * button that starts remapping through UIController, and optional Invert and Full Range toggles
 * bound to that axis in Preferences. Init must run before SetCurrent or SetAxisSettings, since
 * both use the child references it looks up.
 */
using UnityEngine;
using UnityEngine.UI;
using QuadMod.Data;

namespace QuadMod.UI.Components
{
    public class AxisControl : MonoBehaviour
    {
        Text _currentLabel;
        RectTransform _currentTransform;
        Toggle _invertedToggle;
        Toggle _fullRangeToggle;
        Button _assign;
        public Preferences.Axis _id;

        public void Init(Preferences.Axis axis, UIController uiController)
        {
            _id = axis;

            _assign = transform.Find("Assign New Axis").GetComponent<Button>();

            _assign.onClick.AddListener(() => uiController.StartRemapping(axis));

            _currentLabel = transform.Find("CurrentValue/Current/CurrentLabel").GetComponent<Text>();
            _currentTransform = transform.Find("CurrentValue/Current").GetComponent<RectTransform>();
            // A row may lack either toggle; the null checks here, in SetAxisSettings and in
            // SetCurrent handle that.
            if (transform.Find("Invert") != null)
            {
                _invertedToggle = transform.Find("Invert").GetComponent<Toggle>();
                _invertedToggle.onValueChanged.AddListener(SetInverted);
                // The stored setting is applied without notify, so opening the row does not write
                // Preferences back through the listener just added.
                _invertedToggle.SetIsOnWithoutNotify(Preferences.AxisInvert[(int)_id]);
            }

            if (transform.Find("Full Range") != null)
            {
                _fullRangeToggle = transform.Find("Full Range").GetComponent<Toggle>();
                _fullRangeToggle.onValueChanged.AddListener(SetFullRange);
                _fullRangeToggle.SetIsOnWithoutNotify(Preferences.AxisFullRange[(int)_id]);
            }
            
        }

        /// <summary>
        /// Setting isOn does notify, so a changed value runs SetInverted or SetFullRange and
        /// updates Preferences.
        /// </summary>
        public void SetAxisSettings(bool inverted, bool fullRange)
        {
            if (_invertedToggle != null)
                _invertedToggle.isOn = inverted;
            if (_fullRangeToggle != null)
                _fullRangeToggle.isOn = fullRange;
        }

        public void SetFullRange(bool value) { Preferences.SetFullRange(value, _id); }
        public void SetInverted(bool value) { Preferences.SetInverted(value, _id); }

        public void SetCurrent(float axisValue)
        {
            // Without a Full Range toggle the axis is treated as full range.
            bool fullRange = true;

            if (_fullRangeToggle != null)
                fullRange = _fullRangeToggle.isOn;

            axisValue = Mathf.Clamp(axisValue, fullRange ? -1.0f : 0.0f, 1.0f);

            // Travel distance is the track width minus the marker width.
            float sizeDeltaX = _currentTransform.parent.GetComponent<RectTransform>().sizeDelta.x - _currentTransform.sizeDelta.x;
            // Example with 200 units of travel: full range puts -1, 0 and 1 at -100, 0 and 100;
            // half range puts 0 at -100, 0.5 at 0 and 1 at 100.
            _currentTransform.anchoredPosition = new Vector3(fullRange ? sizeDeltaX * 0.5f * axisValue : (-sizeDeltaX * 0.5f) + (sizeDeltaX * axisValue), 0, 0);
            _currentLabel.text = axisValue.ToString("N2");
        }
    }
}
