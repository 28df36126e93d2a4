/*
 * Turns controller axes into a throttle level and a target orientation for the drone that builds
 * up over time, and flags reset and spawn-point presses. Update must run once per frame. It reads
 * every axis through Preferences, turns stick deflection into degrees per second with the shared
 * rate curve, and rotates the stored target by that frame's share. Callers then read GetThrottle
 * and GetDesiredRot, and consume the two button flags through GetReset and GetSetResetPoint.
 * RatesMenu reuses the static rate functions to draw its curves.
 */
using UnityEngine;
using QuadMod.Data;

namespace QuadMod.Input
{
    public class DroneInput
    {
        private const float AXIS_TOLERANCE_FOR_BUTTON = 0.1f;
        /// <summary>
        /// Button-style flags that Update sets when the Reset or SetSpawn axis has moved by more
        /// than AXIS_TOLERANCE_FOR_BUTTON since the previous frame; the previous readings are kept
        /// in the two fields below.
        /// </summary>
        public bool _reset;
        public bool _setResetPoint;
        float _previousResetValue;
        float _previousSetResetPointValue;

        float _contThrottle;

        /// <summary>
        /// Target orientation built up frame by frame; Reset replaces it, and Update multiplies
        /// each frame's rotation onto it.
        /// </summary>
        private Quaternion endRot = Quaternion.identity;
        public DroneInput() { }

        /// <summary>
        /// Restarts from a given orientation and drops the throttle to zero until the next Update
        /// reads the stick again.
        /// </summary>
        public void Reset(Quaternion endRot)
        {
            _contThrottle = 0;
            this.endRot = endRot;
        }

        public void Update(Transform curTransform)
        {
            float Throttle = Preferences.GetInputFor(Preferences.Axis.Throttle);
            float Yaw = Preferences.GetInputFor(Preferences.Axis.Yaw);
            float Pitch = Preferences.GetInputFor(Preferences.Axis.Pitch);
            float Roll = -Preferences.GetInputFor(Preferences.Axis.Roll);
            // Any change of more than 0.1 between frames counts, so both pressing and releasing a
            // button set the flag.
            _reset = Mathf.Abs(Preferences.GetInputFor(Preferences.Axis.Reset) - _previousResetValue) > AXIS_TOLERANCE_FOR_BUTTON;
            _setResetPoint = Mathf.Abs(Preferences.GetInputFor(Preferences.Axis.SetSpawn) - _previousSetResetPointValue) > AXIS_TOLERANCE_FOR_BUTTON;
            _previousResetValue = Preferences.GetInputFor(Preferences.Axis.Reset);
            _previousSetResetPointValue = Preferences.GetInputFor(Preferences.Axis.SetSpawn);
            //In 3D mode, throttle is centered meaning that there are negative alues for reverse thrust. For FPV, the half point is set at 0 instead of the center for better feeling.
            if (!Preferences.GamepadMode && !Preferences.Use3DMode)
            {
                // Maps the -1..1 stick onto 0..1 so that a centred stick gives half throttle, e.g.
                // -1 gives 0, 0 gives 0.5 and 1 gives 1.
                _contThrottle = (Throttle + 1.0f) / 2.0f;
            }
            else
            {
                _contThrottle = Throttle;
            }
            // Outside 3D mode reverse thrust is not allowed, so a gamepad throttle below zero is
            // cut to 0.
            if (!Preferences.Use3DMode && _contThrottle < 0.0f)
            {
                _contThrottle = 0;
            }

            float degY = CalculateDegSecYaw(Yaw);
            float degR = CalculateDegSecRoll(Roll);
            float degP = CalculateDegSecPitch(Pitch);

            // Pitch, yaw and roll rates act about local X, Y and Z; they are carried into world
            // space and scaled by the frame time, giving this frame's rotation as a vector whose
            // length is in degrees.
            Vector3 startToEnd = curTransform.TransformVector(new Vector3(degP, degY, degR)) * Time.deltaTime;

            float mag = startToEnd.magnitude;
            Quaternion deltaRot = Quaternion.identity;
            // Below this length the step stays identity, which also keeps the normalising division
            // away from zero.
            if (Mathf.Abs(mag) > 0.0001f)
            {
                startToEnd /= mag;//Normalizing
                // The vector's direction is the rotation axis and its length the angle, applied at
                // 0.66 of its computed size.
                deltaRot = Quaternion.AngleAxis(mag * 0.66f, startToEnd);
            }

            // Pre-multiplying applies the step about the world-space axis computed above.
            endRot = deltaRot * endRot;
        }

        public Quaternion GetDesiredRot() { return endRot; }

        /// <summary>
        /// Read-and-clear, so one press is handled once; Update also recomputes the flag on its
        /// next call.
        /// </summary>
        public bool GetReset()
        {
            bool reset = _reset;
            _reset = false;
            return reset;
        }

        public bool GetSetResetPoint()
        {
            bool setResetPoint = _setResetPoint;
            _setResetPoint = false;
            return setResetPoint;
        }

        public float GetThrottle() { return _contThrottle; }


        public static float CalculateDegSecPitch(float inputP)
        {
            return CalculateDegSec(inputP, Preferences.RcRateP, Preferences.RateP, Preferences.ExpoP);
        }

        public static float CalculateDegSecRoll(float inputR)
        {
            return CalculateDegSec(inputR, Preferences.RcRateR, Preferences.RateR, Preferences.ExpoR);
        }

        public static float CalculateDegSecYaw(float inputY)
        {
            return CalculateDegSec(inputY, Preferences.RcRateY, Preferences.RateY, Preferences.ExpoY);
        }

        /// <summary>
        /// Blends the input with input cubed by usecurve (curvedValue is input squared) and scales
        /// by rate/10. It then divides by (1 - |input| * grate), so deflection near full grows
        /// faster, and rounds to two decimals. Example: input 1, rate 1, grate 0.7, usecurve 0
        /// gives second 0.3, main 0.1, result 2000 / 0.3 * 0.1 = 666.67.
        /// </summary>
        public static float CalculateDegSec(float input, float rate, float grate, float usecurve)
        {
            float main = input;
            float second = 1.0f - Mathf.Abs(input) * grate;
            float curvedValue = input * 1000 * (input * 1000) / 1000000;
            main = ((main * curvedValue) * usecurve + (main * (1 - usecurve))) * (rate / 10.0f);
            return Mathf.Round((2000.0f * (1.0f / second) * main) * 100.0f) / 100.0f;
        }
    }
}
