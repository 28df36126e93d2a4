/*
 * Binds one slider and its value label to a PhysicsMenu setting; user changes update the label and
 * are reported to PhysicsMenu.ValueChanged with the setting's id.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuadMod.UI.Components
{
    public class PhysicsSlider : MonoBehaviour
    {
        Text _valueLabel;
        Slider _slider;
        float _multiplyBeforeView;
        string _stringFormat;
        PhysicsMenu _physicsMenu;
        PhysicsMenu.PhysicsValue _physicsValue;

        public void Init(PhysicsMenu physicsMenu, PhysicsMenu.PhysicsValue value, float initial, float min, float max, string stringFormat, float multiplyBeforeView)
        {
            _physicsValue = value;
            _physicsMenu = physicsMenu;

            _stringFormat = stringFormat;
            _multiplyBeforeView = multiplyBeforeView;

            _valueLabel = transform.Find("Value").GetComponent<Text>();
            _slider = transform.Find("Slider").GetComponent<Slider>();

            _slider.minValue = min;
            _slider.maxValue = max;
            // The range is set before the value so the value is not clamped to the old range, and
            // without notify so setup reports nothing; the listener is attached only afterwards.
            _slider.SetValueWithoutNotify(initial);
            // The label shows value times _multiplyBeforeView through the given format, e.g. 0.25
            // with multiplier 100 shows 25.
            _valueLabel.text = string.Format(_stringFormat, initial * _multiplyBeforeView);

            _slider.onValueChanged.AddListener(SliderValueChanged);
        }

        void SliderValueChanged(float value)
        {
            _valueLabel.text = string.Format(_stringFormat, value * _multiplyBeforeView);
            _physicsMenu.ValueChanged(_physicsValue, value);
        }

        /// <summary>
        /// Assigning value notifies listeners when it changes, so the label and PhysicsMenu follow.
        /// </summary>
        public void SetValue(float value)
        {
            _slider.value = value;
        }

    }
}
