/*
 * Binds the Rate, Super and Expo sliders of one axis to RatesMenu. Init looks up the children,
 * attaches handlers and shows the starting values. Each handler rounds the new value to two
 * decimals, snaps the slider to it and passes it to RatesMenu, which stores it, redraws and saves.
 * SetValues only updates the display.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuadMod.UI.Components
{
    public class RatesSliders : MonoBehaviour
    {
        private RatesMenu _ratesMenu;
        private RatesMenu.Axis _axis;

        private Slider _rateSlider;
        private Text _rateValueLabel;

        private Slider _superSlider;
        private Text _superValueLabel;

        private Slider _expoSlider;
        private Text _expoValueLabel;

        public void Init(RatesMenu ratesMenu, RatesMenu.Axis rateAxis, float rate, float super, float expo)
        {
            _axis = rateAxis;
            _ratesMenu = ratesMenu;

            _rateSlider = transform.Find("Rate/Slider").GetComponent<Slider>();
            _rateSlider.onValueChanged.AddListener(OnRateChanged);

            _rateValueLabel = transform.Find("Rate/Value").GetComponent<Text>();

            _superSlider = transform.Find("Super/Slider").GetComponent<Slider>();
            _superSlider.onValueChanged.AddListener(OnSuperChanged);
            _superValueLabel = transform.Find("Super/Value").GetComponent<Text>();

            _expoSlider = transform.Find("Expo/Slider").GetComponent<Slider>();
            _expoSlider.onValueChanged.AddListener(OnExpoChanged);
            _expoValueLabel = transform.Find("Expo/Value").GetComponent<Text>();

            // Values are applied after the listeners exist but without notify, so setup does not
            // call back into RatesMenu.
            SetValues(rate, super, expo);
        }

        /// <summary>
        /// Changes only sliders and labels; callers must store the matching Preferences themselves,
        /// as RatesMenu.ResetToDefaults does.
        /// </summary>
        public void SetValues(float rate, float super, float expo)
        {
            _rateSlider.SetValueWithoutNotify(rate);
            _superSlider.SetValueWithoutNotify(super);
            _expoSlider.SetValueWithoutNotify(expo);

            _rateValueLabel.text = rate.ToString("N2");
            _superValueLabel.text = super.ToString("N2");
            _expoValueLabel.text = expo.ToString("N2");
        }

        void OnRateChanged(float value)
        {
            // Rounds to hundredths, e.g. 0.876 becomes 0.88, so the stored value matches the
            // two-decimal label.
            value = Mathf.Round(value * 100.0f) / 100.0f;

            // Without notify, snapping the slider does not run this handler again.
            _rateSlider.SetValueWithoutNotify(value);
            _ratesMenu.ChangeRate(_axis, value);
            _rateValueLabel.text = value.ToString("N2");
        }

        void OnSuperChanged(float value)
        {
            value = Mathf.Round(value * 100.0f) / 100.0f;

            _superSlider.SetValueWithoutNotify(value);
            _ratesMenu.ChangeSuper(_axis, value);
            _superValueLabel.text = value.ToString("N2");
        }

        void OnExpoChanged(float value)
        {
            value = Mathf.Round(value * 100.0f) / 100.0f;

            _expoSlider.SetValueWithoutNotify(value);
            _ratesMenu.ChangeExpo(_axis, value);
            _expoValueLabel.text = value.ToString("N2");
        }
    }
}
