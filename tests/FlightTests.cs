using System;
using QuadMod.Data;
using QuadMod.Input;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace QuadMod.Tests
{
    public class FlightTests : ModTest
    {
        /// <summary>
        /// Axis indices on the Radio joystick, which the tests move with SetAxis; index 3 is left
        /// alone by these tests.
        /// </summary>
        private const int Throttle = 0, Yaw = 1, Pitch = 2, Reset = 4, SetSpawn = 5;

        [Fact]
        public void SpaceSpawnsDroneOnGroundAndTakesOverCameraUntilSpaceAgain()
        {
            Camera camera = GameCamera.GetComponent<Camera>();
            Press(KeyCode.Space);

            Assert.True(Controller.FpvModeEnabled);
            // Spawned on the ground: Physics.Raycast hits the plane at y = 0, and the drone rests
            // 0.02 above it.
            Assert.Equal(0.02f, Quad.transform.position.y, 4);
            // The preference is a horizontal angle, and the camera takes the matching vertical one
            // at the stub's fixed 16:9 aspect: 90 degrees horizontal gives 2 × atan(tan 45° /
            // 1.778) ≈ 58.7 degrees.
            Assert.Equal(Camera.HorizontalToVerticalFieldOfView(Preferences.CameraFov, camera.aspect), camera.fieldOfView, 3);
            Assert.Equal(0.005f, camera.nearClipPlane);
            Assert.False(camera.useOcclusionCulling);
            Transform mount = Quad.transform.Find("CameraPosition");
            // Compared through ToString, so the positions only need to agree to the digits
            // Vector3.ToString prints, not bit for bit.
            Assert.Equal(mount.position.ToString(), GameCamera.position.ToString());
            // Tilted up by the camera angle.
            Assert.Equal(Math.Sin(Preferences.CameraAngle * Mathf.Deg2Rad), GameCamera.forward.y, 3);

            // After ten frames of 0.02 s the camera still sits on the mount.
            Engine.Frame(10);
            Assert.Equal(mount.position.ToString(), GameCamera.position.ToString());

            Press(KeyCode.Space);
            Assert.False(Controller.FpvModeEnabled);
            Assert.True(Quad == null);
            // Leaving FPV removes the drone and gives back the stub camera's defaults: 60 degrees
            // field of view, a 0.3 near plane and occlusion culling on.
            Assert.Equal(60f, camera.fieldOfView, 3);
            Assert.Equal(0.3f, camera.nearClipPlane);
            Assert.True(camera.useOcclusionCulling);
            Engine.Frame();
            Assert.Equal(1.5f, GameCamera.position.y, 4);
        }

        [Fact]
        public void SpawnRules()
        {
            // No ground within 100 m: the drone starts at the camera.
            UnityEngine.Object.FindObjectOfType<CameraController>().transform.position = new Vector3(0f, 150f, 0f);
            Press(KeyCode.Space);
            // With no hit, the drone keeps the camera's height of 150, checked to two decimals.
            Assert.Equal(150f, Quad.transform.position.y, 2);

            // A new level switches FPV off.
            Game.LoadLevel(1);
            Assert.False(Controller.FpvModeEnabled);
            Press(KeyCode.Space);
            // Spawning works again after the level change, 0.02 above the plane; the next Space
            // removes the drone before the pause check.
            Assert.Equal(0.02f, Quad.transform.position.y, 4);
            Press(KeyCode.Space);

            // Paused: Space does nothing.
            GameManagement.GameStateMachine.Instance.PauseObject.SetActive(true);
            Press(KeyCode.Space);
            Assert.False(Controller.FpvModeEnabled);
        }

        [Fact]
        public void ThrottleClimbsYawTurnsAndZeroThrottleLands()
        {
            // Full throttle is set before spawning; 25 frames of 0.02 s give half a second of
            // climb, which must reach above 1 m.
            Radio.SetAxis(Throttle, 1f);
            Press(KeyCode.Space);
            Vector3 heading = Quad.transform.forward;
            Engine.Frame(25);
            Assert.True(Quad.transform.position.y > 1f);

            // Half yaw for another half second must turn the heading by more than 10 degrees.
            Radio.SetAxis(Yaw, 0.5f);
            Engine.Frame(25);
            Assert.True(Vector3.Angle(heading, Quad.transform.forward) > 10f);

            Radio.SetAxis(Yaw, 0f);
            // Half pitch with yaw centred, for one second, must carry the drone more than 1 m from
            // the vertical axis through the origin.
            Radio.SetAxis(Pitch, 0.5f);
            Engine.Frame(50);
            Vector3 flat = new Vector3(Quad.transform.position.x, 0f, Quad.transform.position.z);
            Assert.True(flat.magnitude > 1f);

            Radio.SetAxis(Pitch, 0f);
            // Throttle -1 for 300 frames is six seconds; Rigidbody.Step holds the body at y = 0
            // and drops downward velocity, so it ends exactly on the plane.
            Radio.SetAxis(Throttle, -1f);
            Engine.Frame(300);
            Assert.Equal(0f, Quad.transform.position.y, 3);

            // A target 350 degrees round is 10 degrees back: the PID takes the short way.
            Drone.PIDQuat pid = new Drone.PIDQuat { kP = 1f };
            // With kP = 1 the output is the shortest-way error itself, in degrees about y.
            pid.Update(Quaternion.identity, Quaternion.AngleAxis(350f, Vector3.up), 0.02f);
            Assert.Equal(-10f, pid.GetOutput().y, 2);
        }

        [Fact]
        public void RatesFollowTheirExample()
        {
            // Compared with no precision, so the rate must come out as the float 666.67 exactly.
            Assert.Equal(666.67f, DroneInput.CalculateDegSec(1f, 1f, 0.7f, 0f));
            // Full expo bends the centre: half stick gives less than half of the linear rate.
            Assert.True(DroneInput.CalculateDegSec(0.5f, 1f, 0f, 1f) < DroneInput.CalculateDegSec(0.5f, 1f, 0f, 0f));
        }

        [Fact]
        public void AxisInputAppliesRangeInvertAndDeadzone()
        {
            // Both axes at 0.005: yaw reads 0 through its deadzone, while throttle keeps the raw
            // 0.005, so the deadzone is not applied to throttle.
            Radio.SetAxis(Yaw, 0.005f);
            Radio.SetAxis(Throttle, 0.005f);
            Assert.Equal(0f, Preferences.GetInputFor(Preferences.Axis.Yaw));
            Assert.Equal(0.005f, Preferences.GetInputFor(Preferences.Axis.Throttle));

            Radio.SetAxis(Yaw, 0.25f);
            // With full range off, the stick's 0..1 is spread over -1..1, so 0.25 × 2 − 1 = −0.5;
            // inverting then flips it to 0.5.
            Preferences.AxisFullRange[Yaw] = false;
            Assert.Equal(-0.5f, Preferences.GetInputFor(Preferences.Axis.Yaw));
            Preferences.AxisInvert[Yaw] = true;
            Assert.Equal(0.5f, Preferences.GetInputFor(Preferences.Axis.Yaw));

            // Once the joystick is disconnected there is nothing to read, and the input falls to
            // 0.
            Rewired.ReInput.Disconnect(Radio);
            Assert.Equal(0f, Preferences.GetInputFor(Preferences.Axis.Yaw));
        }

        [Fact]
        public void ThrottleModes()
        {
            // DroneInput is driven directly: each ThrottleFor call sets the stick, runs Update on
            // a bare transform and reads GetThrottle.
            DroneInput input = new DroneInput();
            Transform body = new GameObject("Body").transform;
            float ThrottleFor(float stick)
            {
                Radio.SetAxis(Throttle, stick);
                input.Update(body);
                return input.GetThrottle();
            }

            // By default the stick's -1..1 maps onto 0..1, so -1 gives 0 and centre gives 0.5.
            Assert.Equal(0f, ThrottleFor(-1f));
            Assert.Equal(0.5f, ThrottleFor(0f));
            Preferences.GamepadMode = true;
            // In gamepad mode the stick counts as it is above centre and is cut to 0 below it; 3D
            // mode keeps the negative value, so -0.3 stays -0.3.
            Assert.Equal(0.3f, ThrottleFor(0.3f));
            Assert.Equal(0f, ThrottleFor(-0.3f));
            Preferences.Use3DMode = true;
            Assert.Equal(-0.3f, ThrottleFor(-0.3f));
        }

        [Fact]
        public void ResetSwitchReturnsToSpawnAndRewindsReplay()
        {
            // The replay plays for ten frames before the drone spawns; its playback time at spawn
            // is the point the reset must rewind to.
            ReplayEditor.ReplayEditorController replay = new GameObject("Replay", typeof(ReplayEditor.ReplayEditorController)).GetComponent<ReplayEditor.ReplayEditorController>();
            replay.Play(true);
            Engine.Frame(10);
            Press(KeyCode.Space);
            float spawnTime = replay.PlaybackTime;
            Vector3 spawn = Quad.transform.position;

            Radio.SetAxis(Throttle, 1f);
            Engine.Frame(25);
            // Playback is stopped and the reset switch flipped; one frame later the drone must be
            // back at the spawn with zero velocity and playback at spawnTime.
            replay.Play(false);
            Radio.SetAxis(Reset, 1f);
            Engine.Frame();

            Assert.Equal(spawn.ToString(), Quad.transform.position.ToString());
            Assert.Equal(Vector3.zero.ToString(), Quad.GetComponent<Rigidbody>().velocity.ToString());
            Assert.Equal(spawnTime, replay.PlaybackTime, 3);
            Engine.Frame(5);
            // Five more frames of 0.02 s move playback on by 0.1 s, so the replay runs on from the
            // rewound point.
            Assert.Equal(spawnTime + 0.1f, replay.PlaybackTime, 3);
        }

        [Fact]
        public void SetSpawnSwitchMovesTheSpawn()
        {
            Radio.SetAxis(Throttle, 1f);
            Press(KeyCode.Space);
            Engine.Frame(25);
            // The set-spawn switch, after half a second of climb, takes the current pose as the
            // new spawn.
            Radio.SetAxis(SetSpawn, 1f);
            Engine.Frame();
            float height = Quad.transform.position.y;

            Engine.Frame(10);
            Radio.SetAxis(Reset, 1f);
            Engine.Frame();
            // The reset then returns to that recorded height, not to the ground spawn, to three
            // decimals.
            Assert.Equal(height, Quad.transform.position.y, 3);
        }

        [Fact]
        public void ArrowKeysTiltCameraAndWidenViewAndSaveThem()
        {
            Press(KeyCode.Space);
            float angle = Preferences.CameraAngle;
            float fov = Preferences.CameraFov;

            // Up arrow with a count of 25 must raise the angle by 2 degrees, save it under the
            // mod's prefix, show it with one decimal and tilt the camera to match.
            Press(KeyCode.UpArrow, 25);
            Assert.Equal(angle + 2f, Preferences.CameraAngle, 3);
            Assert.Equal(Preferences.CameraAngle, PlayerPrefs.GetFloat(Preferences.PREFIX + "CameraAngle"));
            Assert.Equal("Camera angle : " + Preferences.CameraAngle.ToString("N1"), Find<UnityEngine.UI.Text>("Messages/MessageText").text);
            Assert.Equal(Math.Sin(Preferences.CameraAngle * Mathf.Deg2Rad), GameCamera.forward.y, 3);

            Press(KeyCode.RightArrow, 25);
            Assert.True(Preferences.CameraFov > fov);
            Assert.Equal(Preferences.CameraFov, PlayerPrefs.GetFloat(Preferences.PREFIX + "CameraFov"));
            // The vertical angle is worked out again from the saved horizontal one at the 16:9
            // aspect the stub camera reports.
            Assert.Equal(Camera.HorizontalToVerticalFieldOfView(Preferences.CameraFov, 16f / 9f), GameCamera.GetComponent<Camera>().fieldOfView, 3);

            // The same counts of down and left undo both changes, so the steps are symmetric; the
            // field of view is matched to two decimals.
            Press(KeyCode.DownArrow, 25);
            Press(KeyCode.LeftArrow, 25);
            Assert.Equal(angle, Preferences.CameraAngle, 3);
            Assert.Equal(fov, Preferences.CameraFov, 2);
        }

        [Fact]
        public void FlipLevelsAndLiftsTheCraft()
        {
            Press(KeyCode.Space);
            // A steep tilt and a falling, sideways velocity are set before the flip.
            Quad.transform.rotation = Quaternion.Euler(70f, 30f, 170f);
            Quad.GetComponent<Rigidbody>().velocity = new Vector3(3f, -2f, 0f);
            float height = Quad.transform.position.y;

            // Flip must stand the craft upright, lift it 1 m and stop it.
            Quad.Flip();

            Assert.Equal(0f, Vector3.Angle(Vector3.up, Quad.transform.up), 2);
            Assert.Equal(height + 1f, Quad.transform.position.y, 4);
            Assert.Equal(Vector3.zero.ToString(), Quad.GetComponent<Rigidbody>().velocity.ToString());
            // Input and PID were re-seeded: the level pose is held.
            Radio.SetAxis(Throttle, 0f);
            Engine.Frame(10);
            Assert.True(Vector3.Angle(Vector3.up, Quad.transform.up) < 1f);
        }

        [Fact]
        public void PropsSpinEachByItsOwnCornerAndHideFromView()
        {
            Radio.SetAxis(Throttle, -1f);
            Press(KeyCode.Space);
            Engine.Frame();

            // At zero throttle and no turn every prop turns 150 degrees a step; FR and BL the other way.
            string[] props = { "propFR", "propBR", "propBL", "propFL" };
            // Sign of each prop's turn about its local z: a 150-degree turn about z is a
            // quaternion with z = sin 75° ≈ 0.966, negative for FR and BL.
            int[] direction = { -1, 1, -1, 1 };
            for (int i = 0; i < props.Length; i++)
            {
                Quaternion spin = Quad.transform.Find(props[i]).localRotation;
                Assert.Equal(direction[i] * Math.Sin(75 * Mathf.Deg2Rad), spin.z, 3);
            }

            // Toggling the props out of view leaves only their shadows; toggling again draws them
            // normally.
            Quad.TogglePropsInView();
            Assert.Equal(ShadowCastingMode.ShadowsOnly, Quad.transform.Find("propFL").GetComponent<Renderer>().shadowCastingMode);
            Quad.TogglePropsInView();
            Assert.Equal(ShadowCastingMode.On, Quad.transform.Find("propFL").GetComponent<Renderer>().shadowCastingMode);
        }
    }
}
