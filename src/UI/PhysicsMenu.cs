/*
 * Connects seven PhysicsSlider components to the physics fields in Preferences. Init adds a slider
 * to each named child and passes the current value, the limits, a display format and a final
 * factor; only mass uses 1000 and a "g" suffix. A slider reports changes through ValueChanged with
 * its PhysicsValue, which writes the matching Preferences field and saves. The reset button sends
 * each slider its default value.
 */
using UnityEngine;
using UnityEngine.UI;
using QuadMod.Data;
using QuadMod.UI.Components;

namespace QuadMod.UI {
    public class PhysicsMenu : MonoBehaviour
    {
        /// <summary>
        /// Tells ValueChanged which Preferences field a slider controls.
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

        /// <summary>
        /// Must run before the reset button is used, because ResetToDefaults reads the slider
        /// fields created here.
        /// </summary>
        public void Init() {
            Button resetButton = transform.Find("Reset To Defaults").GetComponent<Button>();
            resetButton.onClick.AddListener(() => ResetToDefaults());

            _gravitySlider = transform.Find("Gravity").gameObject.AddComponent<PhysicsSlider>();
            _gravitySlider.Init(this, PhysicsValue.Gravity, Preferences.GravityConstant, Preferences.MinGravity, Preferences.MaxGravity, "{0:0.00}", 1f);

            _massSlider = transform.Find("Mass").gameObject.AddComponent<PhysicsSlider>();
            _massSlider.Init(this, PhysicsValue.Mass, Preferences.Mass, Preferences.MinMass, Preferences.MaxMass, "{0:0}g", 1000f);

            _maxThrustSlider = transform.Find("Max Thrust").gameObject.AddComponent<PhysicsSlider>();
            _maxThrustSlider.Init(this, PhysicsValue.MaxThrust, Preferences.MaxThrust, Preferences.MinMaxThrust, Preferences.MaxMaxThrust, "{0:0.0}", 1f);

            _liftInducedSlider = transform.Find("Lift Induced").gameObject.AddComponent<PhysicsSlider>();
            _liftInducedSlider.Init(this, PhysicsValue.LiftInduced, Preferences.LiftInducedDragConstant, Preferences.MinLiftInducedDrag, Preferences.MaxLiftInducedDrag, "{0:0.000}", 1f);

            _parasiticSlider = transform.Find("Parasitic").gameObject.AddComponent<PhysicsSlider>();
            _parasiticSlider.Init(this, PhysicsValue.Parasitic, Preferences.DragConstant, Preferences.MinDrag, Preferences.MaxDrag, "{0:0.000}", 1f);

            _horizontalSlider = transform.Find("Horizontal").gameObject.AddComponent<PhysicsSlider>();
            _horizontalSlider.Init(this, PhysicsValue.Horizontal, Preferences.DragHorizontalCoefficient, Preferences.MinHorizontalCoefficient, Preferences.MaxHorizontalCoefficient, "{0:0.0000}", 1f);

            _verticalSlider = transform.Find("Vertical").gameObject.AddComponent<PhysicsSlider>();
            _verticalSlider.Init(this, PhysicsValue.Vertical, Preferences.DragVerticalCoefficient, Preferences.MinVerticalCoefficient, Preferences.MaxVerticalCoefficient, "{0:0.0000}", 1f);
        }

        /// <summary>
        /// Hands each slider its Preferences default, in the same order as Init.
        /// </summary>
        private void ResetToDefaults() {
            _gravitySlider.SetValue(Preferences.DefaultGravity);
            _massSlider.SetValue(Preferences.DefaultMass);
            _maxThrustSlider.SetValue(Preferences.DefaultMaxThrust);
            _liftInducedSlider.SetValue(Preferences.DefaultLiftInducedDrag);
            _parasiticSlider.SetValue(Preferences.DefaultDrag);
            _horizontalSlider.SetValue(Preferences.DefaultHorizontalCoefficient);
            _verticalSlider.SetValue(Preferences.DefaultVerticalCoefficient);
        }

        /// <summary>
        /// Writes the one field chosen by physicsValue. A value outside the enum writes nothing but
        /// still saves, and every call saves once.
        /// </summary>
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
