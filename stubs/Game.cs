// Stand-in for the game's own classes that the mod patches or reads, and for its level, which
// Game.LoadLevel builds: a camera rig above the ground, an event system and the game state
// machine with its pause menu.
using System.Linq;
using System.Runtime.CompilerServices;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraController : MonoBehaviour
{
    public Transform _actualCam;

    private void FixedUpdate()
    {
        NewFixedUpdateCameraCode();
        MoveCameraToPlayerFixedUpdate();
    }

    private void LateUpdate() { NewUpdateCameraCode(); }

    // Each puts the camera on this follow point. Not inlined, so Harmony's patches hold.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NewFixedUpdateCameraCode() { Follow(_actualCam, transform); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveCameraToPlayerFixedUpdate() { Follow(_actualCam, transform); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NewUpdateCameraCode() { Follow(_actualCam, transform); }

    internal static void Follow(Transform camera, Transform point)
    {
        camera.position = point.position;
        camera.rotation = point.rotation;
    }
}

public static class RewiredInput
{
    public static Player PrimaryPlayer { get { return ReInput.players.AllPlayers[1]; } }
}

public static class Game
{
    /// <summary>
    /// Host control: destroys what is not kept across loads, builds the level, then sends
    /// OnLevelWasLoaded.
    /// </summary>
    public static void LoadLevel(int level)
    {
        foreach (GameObject old in Engine.Objects.Where(o => o.transform.parent == null && !o._keep).ToArray())
        {
            Engine.DestroyNow(old);
        }

        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        GameObject rig = new GameObject("Camera Rig");
        rig.transform.position = new Vector3(0f, 1.5f, 0f);
        camera.transform.position = rig.transform.position;
        rig.AddComponent<CameraController>()._actualCam = camera.transform;

        new GameObject("EventSystem", typeof(EventSystem), typeof(BaseInputModule));

        GameObject pause = new GameObject("Pause Menu");
        pause.SetActive(false);
        new GameObject("GameStateMachine", typeof(GameManagement.GameStateMachine)).GetComponent<GameManagement.GameStateMachine>().PauseObject = pause;

        Engine.Broadcast("OnLevelWasLoaded", level);
    }
}

namespace ReplayEditor
{
    public class ReplayCameraController : MonoBehaviour
    {
        public Transform _actualCam;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update() { CameraController.Follow(_actualCam, transform); }
    }

    /// <summary>
    /// While playing, PlaybackTime runs on with the frames.
    /// </summary>
    public class ReplayEditorController : MonoBehaviour
    {
        private static ReplayEditorController _instance;
        private bool _playing;

        public static ReplayEditorController Instance { get { return _instance; } }

        public float PlaybackTime { get; private set; }

        private void Awake() { _instance = this; }

        private void Update()
        {
            if (_playing)
                PlaybackTime += Time.deltaTime;
        }

        public void SetPlaybackTime(float time) { PlaybackTime = time; }

        public void Play(bool play) { _playing = play; }
    }
}

namespace GameManagement
{
    public class GameStateMachine : MonoBehaviour
    {
        private static GameStateMachine _instance;

        public static GameStateMachine Instance { get { return _instance; } }

        public GameObject PauseObject;

        private void Awake() { _instance = this; }
    }
}

namespace UnityEngine.EventSystems
{
    public class CustomInputModule : BaseInputModule
    {
        public static bool AllowGamepadNavigation;
    }
}
