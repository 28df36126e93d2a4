/*
 * Runs as a UnityModManager mod. Load only registers OnToggle; enabling applies every Harmony
 * patch in this assembly and creates one persistent QuadModController, and disabling removes the
 * patches and destroys that controller. The controller swaps the event system's input modules for
 * CustomInputModule, loads a drone prefab and a UI prefab from an asset bundle, and binds
 * joysticks to the primary Rewired player. Space spawns or removes the drone, and the scene camera
 * is moved onto the drone's camera child. While the drone exists, Update drives DroneInput,
 * handles reset and set-reset-point, and lets the arrow keys adjust and save the camera tilt and
 * field of view.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using QuadMod.Drone;
using QuadMod.Input;
using UnityEngine;
using UnityModManagerNet;
using QuadMod.Data;
using QuadMod.UI;

namespace QuadMod
{
    public static class Main
    {
        /// <summary>
        /// Holds the last toggle value so that a repeated callback with the same value does
        /// nothing. It starts false, so Unload can only run after Init has created _harmony.
        /// </summary>
        static bool _enabled;
        static Harmony _harmony;


        /// <summary>
        /// Removes all patches made by this Harmony id and destroys the controller object. Its
        /// OnDestroy then releases the bundle, the drone and the UI.
        /// </summary>
        static bool Unload(UnityModManager.ModEntry modEntry)
        {
            _harmony.UnpatchAll();
            if(QuadModController.Instance != null)
            {
                UnityEngine.Object.Destroy(QuadModController.Instance.gameObject);
            }
            return true;
        }

        /// <summary>
        /// Patching and controller creation wait until the first enable arrives through OnToggle.
        /// </summary>
        static public bool Load(UnityModManager.ModEntry modEntry)
        {
            modEntry.OnToggle = OnToggle;
            return true;
        }

        /// <summary>
        /// Returns true in every case. Only a real change of state calls Init or Unload.
        /// </summary>
        static bool OnToggle(UnityModManager.ModEntry modEntry, bool value)
        {
            if (_enabled == value)
                return true;
            _enabled = value;

            if (_enabled)
                Init(modEntry);
            else
                Unload(modEntry);

            return true;
        }

        static void Init(UnityModManager.ModEntry modEntry)
        {
            // The mod's Info.Id serves as the Harmony id, so Unload removes exactly these patches.
            _harmony = new Harmony(modEntry.Info.Id);
            _harmony.PatchAll(Assembly.GetExecutingAssembly());

            if(QuadModController.Instance == null)
            {
                // Passing the component type to the GameObject constructor adds QuadModController
                // at once, so its Awake runs here and sets Instance.
                new GameObject("QuadModController", typeof(QuadModController));
            }
        }
    }

    public class QuadModController : MonoBehaviour
    {
        /// <summary>
        /// Set only at the end of a successful Awake and cleared on application quit, so a
        /// half-initialised controller is never exposed.
        /// </summary>
        private static QuadModController _instance;
        public static QuadModController Instance { get { return _instance; } }

        /// <summary>
        /// These layers are combined into one mask for the downward spawn raycast in
        /// InstantiateQuad.
        /// </summary>
        public static LayerMask Solids = LayerMask.GetMask("Default", "Grindable", "Coping", "EncinitasPark", "Props");
        private Camera _actualCamera;

        private GameObject _quadPrefab;
        private GameObject _uiPrefab;
        private CameraController _cameraController;
        private DroneInput _droneInput;
        private Transform _droneRoot;
        private Drone.Drone _drone;
        private Transform _cameraLocator;
        private Vector3 _startPosition;
        private Quaternion _startRotation;
        private AssetBundle _assetBundle;
        /// <summary>
        /// Camera near plane and field of view saved by InstantiateQuad and restored by
        /// DestroyQuad. Until the first spawn they are zero.
        /// </summary>
        private float _defaultClipPlane;
        private float _defaultFieldOfView;
        /// <summary>
        /// Replay editor time saved together with the reset point, so that a reset rewinds the
        /// replay to match.
        /// </summary>
        private float _replayPlaybackTime;
        private UIController _droneUI;

        public void Awake()
        {
            // A second controller destroys itself at once and does no setup.
            if (Instance != null)
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
                return;
            }

            UnityEngine.Object.DontDestroyOnLoad(gameObject);

            // Assumes an EventSystem exists in the scene. All of its input modules are removed so
            // that only the CustomInputModule added below handles UI input, and UpdateModules
            // makes the event system pick up the change.
            UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.Object.FindObjectOfType<UnityEngine.EventSystems.EventSystem>();

            UnityEngine.EventSystems.BaseInputModule[] baseInputModules = eventSystem.GetComponents<UnityEngine.EventSystems.BaseInputModule>();
            foreach (UnityEngine.EventSystems.BaseInputModule item in baseInputModules)
            {
                UnityEngine.Object.Destroy(item);
            }

            // Logs the name of every one of Unity's 32 layers to the mod manager log.
            for (int i = 0; i < 32; i++) {
                UnityModManager.Logger.Log("Layer " + i + " : " + LayerMask.LayerToName(i));
            }

            eventSystem.gameObject.AddComponent<UnityEngine.EventSystems.CustomInputModule>();
            UnityEngine.EventSystems.CustomInputModule.AllowGamepadNavigation = true;
            UnityEngine.EventSystems.EventSystem.current.UpdateModules();

            // The loaded bundles are first searched for one named "quadmod", because Unity refuses
            // to load a bundle that is already loaded. This lets the mod be enabled again after a
            // disable.
            bool bundleAlreadyLoaded = false;
            AssetBundle[] loadedAssetBundles = AssetBundle.GetAllLoadedAssetBundles().ToArray();
            foreach (AssetBundle bundle in loadedAssetBundles) {
                if(bundle.name == "quadmod")
                {
                    _assetBundle = bundle;
                    bundleAlreadyLoaded = true;
                    break;
                }
            }

            if (!bundleAlreadyLoaded) {
                _assetBundle = AssetBundle.LoadFromMemory(ExtractResource("QuadMod.quadmod"));
            }

            // The prefabs are chosen by position in GetAllAssetNames: index 0 is the drone and
            // index 1 is the UI. The bundle must therefore hold at least two assets in that order.
            _quadPrefab = _assetBundle.LoadAsset<GameObject>(_assetBundle.GetAllAssetNames()[0]);
            _uiPrefab = _assetBundle.LoadAsset<GameObject>(_assetBundle.GetAllAssetNames()[1]);

            _droneUI = UnityEngine.Object.Instantiate(_uiPrefab).AddComponent<QuadMod.UI.UIController>();
            _droneUI.Init();
            _droneUI.SetMenuVisible(false);

            _droneInput = new DroneInput();
            // Every newly connected controller triggers a fresh binding pass. OnDestroy removes
            // this handler.
            Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
            ProcessControllers();

            _instance = this;
        }

        private void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs obj) {
            ProcessControllers();
        }

        /// <summary>
        /// Takes every controller away from every Rewired player, then gives each joystick whose
        /// hardware type GUID is not Guid.Empty to the primary player. Joysticks with an empty GUID
        /// stay unassigned.
        /// </summary>
        private void ProcessControllers()
        {
            // Clear joysticks, we will re-add them
            foreach (var player in Rewired.ReInput.players.AllPlayers)
            {
                foreach(Rewired.Controller joystick in player.controllers.Controllers)
                {
                    player.controllers.RemoveController(joystick);
                }
            }

            foreach (var joystick in Rewired.ReInput.controllers.GetJoysticks())
            {
                if (joystick.hardwareTypeGuid != Guid.Empty)
                {
                    RewiredInput.PrimaryPlayer.controllers.AddController(joystick, true);
                }
            }
        }

        public void OnApplicationQuit()
        {
            _instance = null;
        }
        /// <summary>
        /// Looked up once from CameraTransform and cached. If the cached camera is destroyed,
        /// Unity's null comparison makes it be fetched again.
        /// </summary>
        public Camera ActualCamera
        {
            get
            {
                if (_actualCamera == null)
                {
                    _actualCamera = CameraTransform.GetComponent<Camera>();
                }
                return _actualCamera;
            }
        }

        public Transform CameraTransform
        {
            get
            {
                if (_cameraController == null)
                {
                    _cameraController = UnityEngine.Object.FindObjectOfType<CameraController>();
                }
                // For some reason if we don't cache and return the camera from this function CameraTransform becomes null
                return _cameraController._actualCam;
            }
        }

        /// <summary>
        /// True exactly while a drone spawned by ToggleQuad exists.
        /// </summary>
        public bool FpvModeEnabled { get; set; }

        private void OnDestroy()
        {
            Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected;
            // Unload(false) frees the bundle's data but keeps the objects already instantiated
            // from it.
            if(_assetBundle != null)
                _assetBundle.Unload(false);

            // DestroyQuad also restores the camera settings, so it runs only when a drone exists.
            if (_droneRoot != null)
                DestroyQuad();

            UnityEngine.Object.Destroy(_droneUI.gameObject);
        }

        /// <summary>
        /// A drone that is active when a level loads is removed, and the camera defaults are
        /// restored. The player must press Space again to fly.
        /// </summary>
        private void OnLevelWasLoaded(int level)
        {
            if (FpvModeEnabled)
            {
                ToggleQuad();
            }
        }

        private void ToggleQuad() {
            // The flag flips first, so Update and OnLevelWasLoaded see the new state. The matching
            // spawn or teardown follows.
            FpvModeEnabled = !FpvModeEnabled;
            if (FpvModeEnabled)
            {
                InstantiateQuad();
            }
            else
            {
                DestroyQuad();
            }
        }

        /// <summary>
        /// Reads the named manifest resource into a byte array sized to the stream length. Returns
        /// null when no resource has that name.
        /// </summary>
        public static byte[] ExtractResource(string filename)
        {
            using (System.IO.Stream resFilestream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename))
            {
                if (resFilestream == null)
                {
                    return null;
                }
                byte[] res = new byte[resFilestream.Length];
                resFilestream.Read(res, 0, res.Length);
                return res;
            }
        }

        /// <summary>
        /// Reverses the camera changes made by InstantiateQuad. Called without a prior spawn, it
        /// would set the near plane and field of view to zero.
        /// </summary>
        private void DestroyQuad() {
            ActualCamera.useOcclusionCulling = true;
            ActualCamera.nearClipPlane = _defaultClipPlane;
            ActualCamera.fieldOfView = _defaultFieldOfView;
            UnityEngine.Object.Destroy(_droneRoot.gameObject);
        }

        private void InstantiateQuad() {
            // The camera defaults must be captured before they are overwritten at the end of this
            // method.
            _defaultClipPlane = ActualCamera.nearClipPlane;
            _defaultFieldOfView = ActualCamera.fieldOfView;

            _startPosition = CameraTransform.position;
            _startRotation = Quaternion.LookRotation(CameraTransform.forward, Vector3.up);

            // Spawn the drone on the ground if it exists
            if (Physics.Raycast(CameraTransform.position, Vector3.down, out RaycastHit raycastHit, 100f, Solids))
            {
                _startPosition = raycastHit.point + Vector3.up * 0.02f;
                _startRotation = Quaternion.LookRotation(CameraTransform.forward, Vector3.up);
            }

            _droneRoot = UnityEngine.Object.Instantiate(_quadPrefab).transform;
            _droneRoot.position = _startPosition;
            _droneRoot.rotation = _startRotation;

            _cameraLocator = _droneRoot.Find("CameraPosition");
            // A negative X rotation tilts the camera child upward by Preferences.CameraAngle
            // degrees.
            _cameraLocator.localEulerAngles = new Vector3(-Preferences.CameraAngle, 0f, 0f);

            Rigidbody rigidbody = _droneRoot.GetComponent<Rigidbody>();
            // The Drone component is added at runtime and given the shared DroneInput and the
            // prefab's Rigidbody before Respawn places it.
            _drone = _droneRoot.gameObject.AddComponent<Drone.Drone>();
            _drone._controllerSetup = _droneInput;
            _drone._rigidbody = rigidbody;
            rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            _drone.Respawn(_startPosition, _startRotation);

            // The explicit array size must equal the four entries, so Drone.Drone.Props is a
            // constant 4. The prop order is FR, BR, BL, FL.
            _drone._propVisuals = new Transform[Drone.Drone.Props] {
                _droneRoot.Find("propFR"),
                _droneRoot.Find("propBR"),
                _droneRoot.Find("propBL"),
                _droneRoot.Find("propFL")
            };

            if (ReplayEditor.ReplayEditorController.Instance) {
                _replayPlaybackTime = ReplayEditor.ReplayEditorController.Instance.PlaybackTime;
            }

            ActualCamera.useOcclusionCulling = false;
            // Preferences.CameraFov is horizontal, but Camera.fieldOfView is vertical. For
            // example, 90 degrees horizontal at a 16:9 aspect gives about 58.7 degrees vertical.
            ActualCamera.fieldOfView = Camera.HorizontalToVerticalFieldOfView(Preferences.CameraFov, ActualCamera.aspect);
            // Lowered from the saved default and restored in DestroyQuad.
            ActualCamera.nearClipPlane = 0.005f;
        }

        private void Update() {
            // Do not allow inputs while the game is paused
            if (!GameManagement.GameStateMachine.Instance.PauseObject.activeSelf)
            {
                // This block and the F1 block run only while the pause object is inactive.
                if (UnityEngine.Input.GetKeyDown(KeyCode.Space))
                {
                    ToggleQuad();
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.F1))
                {
                    ToggleQuadUI();
                }
            }

            // If the game is paused while the settings menu is open, the menu is closed, which
            // also restores the cursor lock and gamepad navigation.
            if(GameManagement.GameStateMachine.Instance.PauseObject.activeSelf && _droneUI.SettingsVisible) {
                ToggleQuadUI();
            }

            if (FpvModeEnabled)
            {
                // DroneInput is updated before the reset and set-point queries below read it in
                // the same frame.
                _droneInput.Update(_droneRoot);

                // Reset returns the drone to the saved reset point and, if a replay editor exists,
                // rewinds it to the time saved with that point and plays it.
                if (_droneInput.GetReset())
                {
                    _drone.Respawn(_startPosition, _startRotation);
                    if (ReplayEditor.ReplayEditorController.Instance) {
                        ReplayEditor.ReplayEditorController.Instance.SetPlaybackTime(_replayPlaybackTime);
                        ReplayEditor.ReplayEditorController.Instance.Play(true);
                    }
                }

                // Sets the reset point from the drone's current pose and the replay time of this
                // moment.
                if(_droneInput.GetSetResetPoint()) {
                    _startPosition = _drone.transform.position;
                    _startRotation = _drone.transform.rotation;

                    if (ReplayEditor.ReplayEditorController.Instance) {
                        _replayPlaybackTime = ReplayEditor.ReplayEditorController.Instance.PlaybackTime;
                    }
                }

                if (UnityEngine.Input.GetKey(KeyCode.UpArrow))
                {
                    // Tilt changes at 4 degrees per second of holding, so half a second adds 2
                    // degrees. Preferences are saved on every frame the key is held.
                    Preferences.CameraAngle = Preferences.CameraAngle + 4f * Time.deltaTime;
                    Preferences.Save();
                    _droneUI.ShowMessage("Camera angle : " + Preferences.CameraAngle.ToString("N1"));
                    _cameraLocator.localEulerAngles = Vector3.right * -Preferences.CameraAngle;
                }
                if (UnityEngine.Input.GetKey(KeyCode.DownArrow))
                {
                    Preferences.CameraAngle = Preferences.CameraAngle - 4f * Time.deltaTime;
                    Preferences.Save();
                    _droneUI.ShowMessage("Camera angle : " + Preferences.CameraAngle.ToString("N1"));
                    _cameraLocator.localEulerAngles = Vector3.right * -Preferences.CameraAngle;
                }
                if (UnityEngine.Input.GetKey(KeyCode.RightArrow))
                {
                    // The camera's vertical field of view changes at 4 degrees per second. It is
                    // converted back to horizontal so the stored preference and the message stay
                    // in the same unit as at spawn.
                    ActualCamera.fieldOfView += 4f * Time.deltaTime;
                    float horizontalFov = Camera.VerticalToHorizontalFieldOfView(ActualCamera.fieldOfView, ActualCamera.aspect);
                    Preferences.CameraFov = horizontalFov;
                    Preferences.Save();
                    _droneUI.ShowMessage("Field of view : " + horizontalFov.ToString("N1"));
                }
                if (UnityEngine.Input.GetKey(KeyCode.LeftArrow))
                {
                    ActualCamera.fieldOfView -= 4f * Time.deltaTime;
                    float horizontalFov = Camera.VerticalToHorizontalFieldOfView(ActualCamera.fieldOfView, ActualCamera.aspect);
                    Preferences.CameraFov = horizontalFov;
                    Preferences.Save();
                    _droneUI.ShowMessage("Field of view : " + horizontalFov.ToString("N1"));
                }
            }
        }

        /// <summary>
        /// While the menu is shown, the cursor is visible and free and gamepad UI navigation is
        /// turned off. Hiding the menu hides and locks the cursor again.
        /// </summary>
        private void ToggleQuadUI() {
            _droneUI.SetMenuVisible(!_droneUI.SettingsVisible);
            UnityEngine.Cursor.visible = _droneUI.SettingsVisible;
            // Disable gamepad navigation while the menu is visible
            UnityEngine.EventSystems.CustomInputModule.AllowGamepadNavigation = !_droneUI.SettingsVisible;

            UnityEngine.Cursor.lockState = _droneUI.SettingsVisible ? CursorLockMode.None : CursorLockMode.Locked;
        }

        /// <summary>
        /// Copies the pose of the drone's CameraPosition child to the scene camera. It needs
        /// InstantiateQuad to have set _cameraLocator.
        /// </summary>
        public void UpdateCamera()
        {
            ActualCamera.transform.position = _cameraLocator.position;
            ActualCamera.transform.rotation = _cameraLocator.rotation;
        }
    }
}
