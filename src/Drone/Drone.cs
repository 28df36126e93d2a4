/*
 * Flies a rigidbody quadcopter on each physics step. It reads the desired rotation and throttle
 * from a DroneInput, steers the rotation with a PIDQuat, applies thrust, drag, ground effect and
 * gravity, and spins the propeller meshes to match. UpdateMomentum and ExternalForces run before
 * UpdateProps, because UpdateProps reads the smoothed momentum and throttle those two store.
 * Physics values are read from Preferences each step, so edits there apply on the next
 * FixedUpdate. Flip and Respawn reset the body, the DroneInput and the PID state together.
 */
using QuadMod.Input;
using UnityEngine;

namespace QuadMod.Drone
{
    public class Drone : MonoBehaviour
    {
        /// <summary>
        /// The Propellor order sets the index into _propSpeeds and _propVisuals, so _propVisuals
        /// needs at least Props entries in this order.
        /// </summary>
        public enum Propellor {FR, BR, BL, FL}
        public const int Props = 4;

        public DroneInput _controllerSetup;
        public Rigidbody _rigidbody;
        public Transform[] _propVisuals;

        /// <summary>
        /// Per-propeller speed, in 0..1 once UpdateProps has rescaled it.
        /// </summary>
        private float[] _propSpeeds = new float[Props];

        /// <summary>
        /// Degrees of spin added per FixedUpdate: 150 at zero speed and up to 650 at speed 1.
        /// </summary>
        private float _basePropSpeed = 150;
        private float _thrustPropSpeed = 500;

        private float _highSpeedDragStart = 12;
        private float _highSpeedDragMultiplier = 0.025f;
        private float _upwardsAmountWhenCrashFlip = 1f;

        private float _pidP = 1.8f;
        private float _pidI = 0f;
        private float _pidD = 0.8f;
        
        private readonly PIDQuat _pidRot = new PIDQuat();
        
        /// <summary>
        /// Smoothed, body-frame record of the PID output, used only for propeller mixing.
        /// </summary>
        private Vector3 _appliedRelMom;
        private float _appliedThrottle;
        
        public void Flip()
        {
            _rigidbody.angularVelocity = Vector3.zero;
            _rigidbody.velocity = Vector3.zero;

            // Levels the drone while keeping its heading, because the vertical part of forward is
            // dropped. The PID reset afterwards stops old error from producing a torque burst.
            transform.rotation = Quaternion.LookRotation(new Vector3(transform.forward.x, 0f, transform.forward.z), Vector3.up);
            _controllerSetup.Reset(transform.rotation);

            transform.Translate(0f, _upwardsAmountWhenCrashFlip, 0f, Space.World);

            _pidRot.Reset();
        }

        public void Respawn(Vector3 position, Quaternion rotation)
        {
            // Lifts Unity's angular velocity cap so the PID torque is never clipped.
            _rigidbody.maxAngularVelocity = float.PositiveInfinity;
            transform.position = position;
            transform.rotation = rotation;

            _rigidbody.velocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
            // Setting the rigidbody rotation as well keeps the physics body in step with the
            // transform immediately.
            _rigidbody.rotation = rotation;

            _appliedRelMom = Vector3.zero;

            _controllerSetup.Reset(rotation);
            _pidRot.Reset();
        }

        void FixedUpdate()
        {
            // Copies the mass only when it differs by more than 0.0001, so the rigidbody is not
            // rewritten every step.
            if (Mathf.Abs(_rigidbody.mass - Data.Preferences.Mass) > 0.0001f)
            {
                _rigidbody.mass = Data.Preferences.Mass;
            }

            // The gains are pushed every step, so changing the fields above retunes the controller
            // on the next step.
            _pidRot.kP = _pidP;
            _pidRot.kI = _pidI;
            _pidRot.kD = _pidD;

            UpdateMomentum(_controllerSetup.GetDesiredRot());
            
            ExternalForces(_controllerSetup.GetThrottle());
            UpdateProps();
        }

        private void UpdateMomentum(Quaternion desiredRot)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
            _pidRot.Update(_rigidbody.rotation, desiredRot, Time.deltaTime);
            var input = _pidRot.GetOutput();

            // Acceleration mode treats the output as angular acceleration, ignoring the inertia
            // tensor. It is applied in the body frame, matching PIDQuat's error, which is
            // expressed in the current rotation's frame.
            _rigidbody.AddRelativeTorque(input, ForceMode.Acceleration);

            // The rotation of the quad can be effected by some external PIDs
            // This captures the momentum that has been applied by them
            Vector3 momentum = (0.2f * input) / (_pidP + _pidD);
            // With the default gains the divisor is 2.6. A constant input of (2.6,0,0) gives a
            // momentum of (0.2,0,0), and the average closes 20% of the remaining gap each step.
            _appliedRelMom = 0.8f * _appliedRelMom + 0.2f * momentum;
        }

        private void ExternalForces(float contThrottle)
        {
            Vector3 up = transform.up;
            Vector3 front = transform.forward;
            Vector3 right = transform.right;
            float speed = _rigidbody.velocity.magnitude;

            // Thrust
            Vector3 appliedForce = up * (contThrottle * Data.Preferences.MaxThrust);
            // The default 35.5 N on 0.75 kg gives 47.3 m/s² against 12.85 m/s² of gravity, so
            // hovering needs a throttle of about 0.27.
            _rigidbody.AddForce(appliedForce);
            _appliedThrottle = contThrottle;

            // Lift induced drag
            float liftInducedDrag = 1f / Mathf.Max(speed, 1f) * Data.Preferences.LiftInducedDragConstant;
            // The force magnitude is the constant times speed/max(speed,1). That is a steady 0.768
            // at 1 m/s or more, and falls linearly to zero below 1 m/s.
            _rigidbody.AddForce(-_rigidbody.velocity * liftInducedDrag);

            // Drag
            float absUDotV = Mathf.Abs(Vector3.Dot(_rigidbody.velocity, up));
            float absFDotV = Mathf.Abs(Vector3.Dot(_rigidbody.velocity, front));
            float absRDotV = Mathf.Abs(Vector3.Dot(_rigidbody.velocity, right));
            
            // Multiplying the dot product by its absolute value keeps the sign while squaring the
            // size. At 10 m/s forward this gives 2.684·0.0015·100 ≈ 0.40 N, and at 10 m/s
            // vertically ≈ 1.50 N.
            float upwardsDrag = Data.Preferences.DragConstant * Data.Preferences.DragVerticalCoefficient * Vector3.Dot(_rigidbody.velocity, up) * absUDotV;
            float forwardsDrag = Data.Preferences.DragConstant * Data.Preferences.DragHorizontalCoefficient * Vector3.Dot(_rigidbody.velocity, front) * absFDotV;
            float sidewardsDrag = Data.Preferences.DragConstant * Data.Preferences.DragHorizontalCoefficient * Vector3.Dot(_rigidbody.velocity, right) * absRDotV;

            _rigidbody.AddForce(upwardsDrag * -1 * up);
            _rigidbody.AddForce(forwardsDrag * -1 * front);
            _rigidbody.AddForce(sidewardsDrag * -1 * right);
            
            // Aerodynamic Drag
            if (speed > _highSpeedDragStart)
            {
                // At 20 m/s the coefficient is 8·0.025 = 0.2, a 4 N force against the velocity.
                float aeroDrag = (speed - _highSpeedDragStart) * _highSpeedDragMultiplier;
                _rigidbody.AddForce(aeroDrag * -_rigidbody.velocity);
            }
            
            // Ground effect
            if (Physics.Raycast(transform.position, -transform.up, out RaycastHit hit, Data.Preferences.GroundEffectMaxHeight, QuadModController.Solids))
            {
                // Vector3.Angle gives 0..180 degrees. The check below keeps only tilts under 90°,
                // where the cosine is positive.
                float angle = Vector3.Angle(Vector3.up, transform.up) * Mathf.Deg2Rad;
                float distance = hit.distance;
                if (distance < Data.Preferences.GroundEffectMaxHeight && Mathf.Abs(angle) < Mathf.PI / 2f)
                {
                    // The factor falls from 22 at distance 0 to 5.5 at 0.25 and to 0 at 0.5. It is
                    // scaled by throttle and pushes along world up, not body up.
                    float effect = Data.Preferences.GroundEffectAmount * Mathf.Pow(distance / Data.Preferences.GroundEffectMaxHeight - 1f, 2f) * Mathf.Cos(angle);
                    _rigidbody.AddForce(Vector3.up * (contThrottle * effect));
                }
            }

            // Acceleration mode makes gravity independent of mass, unlike the thrust above.
            _rigidbody.AddForce(Data.Preferences.GravityConstant * Vector3.down, ForceMode.Acceleration);
        }

        private void UpdateProps()
        {
            // Each momentum component is added to two propellers and subtracted from the other
            // two, on top of the absolute throttle.
            _propSpeeds[(int) Propellor.FR] = Mathf.Abs(_appliedThrottle) + _appliedRelMom.x - _appliedRelMom.y + _appliedRelMom.z;
            _propSpeeds[(int) Propellor.BR] = Mathf.Abs(_appliedThrottle) - _appliedRelMom.x - _appliedRelMom.y - _appliedRelMom.z;
            _propSpeeds[(int) Propellor.BL] = Mathf.Abs(_appliedThrottle) - _appliedRelMom.x + _appliedRelMom.y + _appliedRelMom.z;
            _propSpeeds[(int) Propellor.FL] = Mathf.Abs(_appliedThrottle) + _appliedRelMom.x + _appliedRelMom.y - _appliedRelMom.z;


            // Because min starts at 1 and max at 0, the speeds are shifted only when one is
            // negative and scaled only when one exceeds 1.
            float maxSpeed = 0f;
            float minSpeed = 1f;

            for (int i = 0; i < Props; i++)
            {
                if (_propSpeeds[i] > maxSpeed)
                {
                    maxSpeed = _propSpeeds[i];
                }

                if (_propSpeeds[i] < minSpeed)
                {
                    minSpeed = _propSpeeds[i];
                }
            }

            // Rescale the speed of the props to keep them in the correct range
            if (minSpeed < 0)
            {
                for (int i = 0; i < Props; i++)
                {
                    _propSpeeds[i] += -minSpeed;
                }

                maxSpeed += -minSpeed;
            }
            
            // Example: (0.5,-0.2,0.3,0.9) shifts to (0.7,0,0.5,1.1), then divides to about
            // (0.636,0,0.455,1).
            if (maxSpeed > 1f)
            {
                for (int i = 0; i < Props; i++)
                {
                    _propSpeeds[i] /= maxSpeed;
                }
            }
		
            // FR and BL turn negatively and BR and FL positively, so diagonal pairs spin the same
            // way.
            _propVisuals[(int)Propellor.FR].Rotate(0.0f, 0.0f, (_basePropSpeed + _thrustPropSpeed * _propSpeeds[(int)Propellor.FR]) * -1f, Space.Self);
            _propVisuals[(int)Propellor.BL].Rotate(0.0f, 0.0f, (_basePropSpeed + _thrustPropSpeed * _propSpeeds[(int)Propellor.BL]) * -1f, Space.Self);
            _propVisuals[(int)Propellor.BR].Rotate(0.0f, 0.0f, _basePropSpeed + _thrustPropSpeed * _propSpeeds[(int)Propellor.BR], Space.Self);
            _propVisuals[(int)Propellor.FL].Rotate(0.0f, 0.0f, _basePropSpeed + _thrustPropSpeed * _propSpeeds[(int)Propellor.FL], Space.Self);
        }
        
        public void TogglePropsInView()
        {
            // Swaps each renderer between On and ShadowsOnly, which hides the mesh but keeps its
            // shadow. Any other mode becomes On.
            foreach (var propVisual in _propVisuals)
            {
                var renderer = propVisual.GetComponent<Renderer>();
                renderer.shadowCastingMode = renderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On
                                                 ? UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly
                                                 : UnityEngine.Rendering.ShadowCastingMode.On;
            }
        }
    }
}
