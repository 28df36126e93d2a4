/*
 * Computes a PID control vector from the rotation error between a current and a target quaternion,
 * expressed in the current rotation's local frame.
 */
using UnityEngine;

namespace QuadMod.Drone
{
    public class PIDQuat
    {
        private Vector3 errorP;
        private Vector3 errorI;
        private Vector3 errorD;

        private Vector3 errorPOld;

        public float kP;
        public float kI;
        public float kD;

        public void Reset()
        {
            errorP = Vector3.zero;
            errorI = Vector3.zero;
            errorD = Vector3.zero;
            errorPOld = Vector3.zero;
        }

        public void Update(Quaternion current, Quaternion target, float deltaTime)
        {
            if (deltaTime <= 0f)
            {
                return;
            }

            // This is the rotation still needed, seen from current. An error of 270° about an axis
            // becomes -90°.
            Quaternion error = Quaternion.Inverse(current) * target;
            error.ToAngleAxis(out var angle, out var angularDifference);
            // Past 180 degrees the short way round is the other way.
            if (angle > 180f)
            {
                angle -= 360f;
            }

            errorPOld = errorP;
            errorP = angularDifference * angle;
            // The integral sums once per call without deltaTime. The derivative equals 0.2·old +
            // 0.8·slope, which smooths the slope over steps.
            errorI = errorI + errorP;
            Vector3 slope = (errorP - errorPOld) / deltaTime;
            errorD = 0.2f * (errorD + 4f * slope);
        }

        public Vector3 GetOutput()
        {
            return errorP * kP + errorI * kI + errorD * kD;
        }
    }
}
