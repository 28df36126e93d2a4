using UnityEngine;
using UnityEngine.UI;
using QuadMod.Data;
using QuadMod.UI.Components;

namespace QuadMod.UI {
    /// <summary>
    /// Sliders for the flight physics constants. Each change is written to Preferences and saved.
    /// </summary>
    public class PhysicsMenu : MonoBehaviour
    {
        /// <summary>
        /// Identifies which preference a PhysicsSlider writes through ValueChanged.
        /// </summary>
        public enum PhysicsValue {
            Gravity,
            Mass,
            MaxThrust,
            LiftInduced,
            Parasitic,
            Horizontal,
            Vertical
        }

        private PhysicsSlider _gravitySlider;
        private PhysicsSlider _massSlider;
        private PhysicsSlider _maxThrustSlider;
        private PhysicsSlider _liftInducedSlider;
        private PhysicsSlider _parasiticSlider;
        private PhysicsSlider _horizontalSlider;
        private PhysicsSlider _verticalSlider;

        public void Init() {
            Button resetButton = transform.Find("Reset To Defaults").GetComponent<Button>();
            resetButton.onClick.AddListener(() => ResetToDefaults());

            _gravitySlider = transform.Find("Gravity").gameObject.AddComponent<PhysicsSlider>();
            _gravitySlider.Init(this, PhysicsValue.Gravity, Preferences.GravityConstant, 6f, 20f, "{0:0.00}", 1f);

            _massSlider = transform.Find("Mass").gameObject.AddComponent<PhysicsSlider>();
            // Mass is stored in kilograms but shown in grams: 0.75 displays as "750g".
            _massSlider.Init(this, PhysicsValue.Mass, Preferences.Mass, 0.1f, 1.2f, "{0:0}g", 1000f);

            _maxThrustSlider = transform.Find("Max Thrust").gameObject.AddComponent<PhysicsSlider>();
            _maxThrustSlider.Init(this, PhysicsValue.MaxThrust, Preferences.MaxThrust, 5f, 40f, "{0:0.0}", 1f);

            _liftInducedSlider = transform.Find("Lift Induced").gameObject.AddComponent<PhysicsSlider>();
            _liftInducedSlider.Init(this, PhysicsValue.LiftInduced, Preferences.LiftInducedDragConstant, 0.5f, 3f, "{0:0.000}", 1f);

            _parasiticSlider = transform.Find("Parasitic").gameObject.AddComponent<PhysicsSlider>();
            _parasiticSlider.Init(this, PhysicsValue.Parasitic, Preferences.DragConstant, 0.5f, 5f, "{0:0.000}", 1f);

            _horizontalSlider = transform.Find("Horizontal").gameObject.AddComponent<PhysicsSlider>();
            _horizontalSlider.Init(this, PhysicsValue.Horizontal, Preferences.DragHorizontalCoefficient, 0.0001f, 0.01f, "{0:0.0000}", 1f);

            _verticalSlider = transform.Find("Vertical").gameObject.AddComponent<PhysicsSlider>();
            _verticalSlider.Init(this, PhysicsValue.Vertical, Preferences.DragVerticalCoefficient, 0.0001f, 0.01f, "{0:0.0000}", 1f);
        }

        /// <summary>
        /// These defaults lie within each slider's range. SetValue is expected to go through
        /// ValueChanged, which saves them.
        /// </summary>
        private void ResetToDefaults() {
            _gravitySlider.SetValue(12.85f);
            _massSlider.SetValue(0.75f);
            _maxThrustSlider.SetValue(35.5f);
            _liftInducedSlider.SetValue(0.768f);
            _parasiticSlider.SetValue(2.684f);
            _horizontalSlider.SetValue(0.0015f);
            _verticalSlider.SetValue(0.0056f);
        }

        public void ValueChanged(PhysicsValue physicsValue, float value) {
            switch(physicsValue) {
                case PhysicsValue.Gravity:
                    Preferences.GravityConstant = value;
                    break;
                case PhysicsValue.Mass:
                    Preferences.Mass = value;
                    break;
                case PhysicsValue.MaxThrust:
                    Preferences.MaxThrust = value;
                    break;
                case PhysicsValue.LiftInduced:
                    Preferences.LiftInducedDragConstant = value;
                    break;
                case PhysicsValue.Parasitic:
                    Preferences.DragConstant = value;
                    break;
                case PhysicsValue.Horizontal:
                    Preferences.DragHorizontalCoefficient = value;
                    break;
                case PhysicsValue.Vertical:
                    Preferences.DragVerticalCoefficient = value;
                    break;
            }
            Preferences.Save();
        }
    }
}
