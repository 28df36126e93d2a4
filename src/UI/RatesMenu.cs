/*
 * Rates settings page with three RatesSliders rows and a graph of stick input against rotation
 * rate for roll, pitch and yaw. Init loads the current Preferences into the sliders, builds the
 * three curve renderers coloured after their labels and draws the graph once. Slider changes
 * arrive through ChangeRate, ChangeSuper and ChangeExpo, which write the matching Preferences
 * field, redraw and save. ResetToDefaults does the same for all nine values at once. The curves
 * come from DroneInput's static rate functions, so graph and flight share one formula.
 */
using UnityEngine;
using UnityEngine.UI;
using QuadMod.UI.Components;
using QuadMod.Data;
using QuadMod.Input;

namespace QuadMod.UI
{
    public class RatesMenu : MonoBehaviour
    {
        private UILineRenderer _rollCurve;
        private UILineRenderer _pitchCurve;
        private UILineRenderer _yawCurve;
        private Text _graphMaxScaleLabel;
        private Text _rollRateLabel;
        private Text _pitchRateLabel;
        private Text _yawRateLabel;
        private RatesSliders _rollSliders;
        private RatesSliders _pitchSliders;
        private RatesSliders _yawSliders;
        /// <summary>
        /// Samples per curve across the graph width.
        /// </summary>
        private int _numberOfPoints = 120;
        /// <summary>
        /// Tells which row a RatesSliders reports for; each Change method maps it to that axis's
        /// Preferences field.
        /// </summary>
        public enum Axis { Roll, Pitch, Yaw };

        public void Init()
        {
            // Set sliders
            _rollSliders = transform.Find("Roll Rates").gameObject.AddComponent<RatesSliders>();
            // The Rate slider carries RcRate and the Super slider carries Rate, matching how
            // ChangeRate and ChangeSuper store them.
            _rollSliders.Init(this, Axis.Roll, Preferences.RcRateR, Preferences.RateR, Preferences.ExpoR);
            _pitchSliders = transform.Find("Pitch Rates").gameObject.AddComponent<RatesSliders>();
            _pitchSliders.Init(this, Axis.Pitch, Preferences.RcRateP, Preferences.RateP, Preferences.ExpoP);
            _yawSliders = transform.Find("Yaw Rates").gameObject.AddComponent<RatesSliders>();
            _yawSliders.Init(this, Axis.Yaw, Preferences.RcRateY, Preferences.RateY, Preferences.ExpoY);

            // Graph
            _graphMaxScaleLabel = transform.Find("Rates Graph/Graph Scale/Top Value").GetComponent<Text>();
            _rollRateLabel = transform.Find("Rates Graph/Info/Labels/Roll").GetComponent<Text>();
            _pitchRateLabel = transform.Find("Rates Graph/Info/Labels/Pitch").GetComponent<Text>();
            _yawRateLabel = transform.Find("Rates Graph/Info/Labels/Yaw").GetComponent<Text>();

            _rollCurve = transform.Find("Rates Graph/Graph Area/RollLine").gameObject.AddComponent<UILineRenderer>();
            _pitchCurve = transform.Find("Rates Graph/Graph Area/PitchLine").gameObject.AddComponent<UILineRenderer>();
            _yawCurve = transform.Find("Rates Graph/Graph Area/YawLine").gameObject.AddComponent<UILineRenderer>();

            // Each curve takes its label's colour, so the labels serve as the legend.
            _rollCurve.color = _rollRateLabel.color;
            _pitchCurve.color = _pitchRateLabel.color;
            _yawCurve.color = _yawRateLabel.color;

            _rollCurve.LineThickness = 3f;
            _pitchCurve.LineThickness = 3f;
            _yawCurve.LineThickness = 3f;

            UpdateGraph();

            transform.Find("Rates Graph/Info/Reset To Defaults").GetComponent<Button>().onClick.AddListener(() => ResetToDefaults());
        }

        private void UpdateGraph()
        {
            // The vertical scale is the largest full-stick rate of the three axes, so the fastest
            // curve reaches the top edge.
            float maxScale = Mathf.Max(DroneInput.CalculateDegSecPitch(1.0f), Mathf.Max(DroneInput.CalculateDegSecRoll(1.0f), DroneInput.CalculateDegSecYaw(1.0f)));

            float totalSizeX = 650;
            // The graph area is taken as 650 by 450, with the zero line at half the height, 225.
            float halfsizeY = (450 / 2);
            float step = totalSizeX / _numberOfPoints;

            Vector2[] pointsR = new Vector2[_numberOfPoints];
            Vector2[] pointsP = new Vector2[_numberOfPoints];
            Vector2[] pointsY = new Vector2[_numberOfPoints];

            for (int i = 0; i < _numberOfPoints; i++)
            {
                // Samples from -1 upward in steps of 2/120; the last sample is about 0.983, just
                // under +1.
                float input = Mathf.Lerp(-1.0f, 1.0f, ((float)i / _numberOfPoints));
                float valueR = DroneInput.CalculateDegSecRoll(input);
                float valueP = DroneInput.CalculateDegSecPitch(input);
                float valueY = DroneInput.CalculateDegSecYaw(input);

                // Height is 225 plus the rate's share of maxScale times 225. A rate equal to
                // maxScale sits at 450 and zero sits at 225. Because the curve is symmetric about
                // zero, the rate at -1 input lands near 0.
                pointsR[i] = new Vector2(step * i, halfsizeY + (valueR / maxScale) * halfsizeY);
                pointsP[i] = new Vector2(step * i, halfsizeY + (valueP / maxScale) * halfsizeY);
                pointsY[i] = new Vector2(step * i, halfsizeY + (valueY / maxScale) * halfsizeY);
            }

            _rollCurve.Points = pointsR;
            _pitchCurve.Points = pointsP;
            _yawCurve.Points = pointsY;

            // Marks the renderers for rebuild so the new point arrays get drawn.
            _rollCurve.SetVerticesDirty();
            _pitchCurve.SetVerticesDirty();
            _yawCurve.SetVerticesDirty();

            _graphMaxScaleLabel.text = maxScale.ToString("0");

            // The labels show full-stick rates rounded to whole degrees per second.
            _rollRateLabel.text = "Roll : " + DroneInput.CalculateDegSecRoll(1.0f).ToString("0") + " deg/sec";
            _pitchRateLabel.text = "Pitch : " + DroneInput.CalculateDegSecPitch(1.0f).ToString("0") + " deg/sec";
            _yawRateLabel.text = "Yaw : " + DroneInput.CalculateDegSecYaw(1.0f).ToString("0") + " deg/sec";
        }

        /// <summary>
        /// Writes the defaults to Preferences first, then pushes them into the sliders without
        /// triggering their handlers, so the graph is redrawn and Preferences saved once rather
        /// than once per slider.
        /// </summary>
        public void ResetToDefaults()
        {
            Preferences.RcRateP = Preferences.DefaultRcRateP;
            Preferences.RcRateR = Preferences.DefaultRcRateR;
            Preferences.RcRateY = Preferences.DefaultRcRateY;

            Preferences.RateP = Preferences.DefaultRateP;
            Preferences.RateR = Preferences.DefaultRateR;
            Preferences.RateY = Preferences.DefaultRateY;

            Preferences.ExpoP = Preferences.DefaultExpoP;
            Preferences.ExpoR = Preferences.DefaultExpoR;
            Preferences.ExpoY = Preferences.DefaultExpoY;

            _rollSliders.SetValues(Preferences.DefaultRcRateR, Preferences.DefaultRateR, Preferences.DefaultExpoR);
            _pitchSliders.SetValues(Preferences.DefaultRcRateP, Preferences.DefaultRateP, Preferences.DefaultExpoP);
            _yawSliders.SetValues(Preferences.DefaultRcRateY, Preferences.DefaultRateY, Preferences.DefaultExpoY);

            UpdateGraph();
            Preferences.Save();
        }

        /// <summary>
        /// Reached from a row's Rate slider and stored as that axis's RcRate. Every change redraws
        /// and saves, so dragging a slider saves on each value change.
        /// </summary>
        public void ChangeRate(Axis axis, float value)
        {
            switch (axis)
            {
                case Axis.Roll:
                    Preferences.RcRateR = value;
                    break;
                case Axis.Pitch:
                    Preferences.RcRateP = value;
                    break;
                case Axis.Yaw:
                    Preferences.RcRateY = value;
                    break;
            }

            UpdateGraph();
            Preferences.Save();
        }

        /// <summary>
        /// Stores the Super slider into Rate, which CalculateDegSec uses in its divisor term.
        /// </summary>
        public void ChangeSuper(Axis axis, float value)
        {
            switch (axis)
            {
                case Axis.Roll:
                    Preferences.RateR = value;
                    break;
                case Axis.Pitch:
                    Preferences.RateP = value;
                    break;
                case Axis.Yaw:
                    Preferences.RateY = value;
                    break;
            }

            UpdateGraph();
            Preferences.Save();
        }

        /// <summary>
        /// Stores expo for the axis, the blend between linear and cubed response.
        /// </summary>
        public void ChangeExpo(Axis axis, float value)
        {
            switch (axis)
            {
                case Axis.Roll:
                    Preferences.ExpoR = value;
                    break;
                case Axis.Pitch:
                    Preferences.ExpoP = value;
                    break;
                case Axis.Yaw:
                    Preferences.ExpoY = value;
                    break;
            }

            UpdateGraph();
            Preferences.Save();
        }
    }
}
