/*
 * Root of the mod's settings overlay; Init must run before anything else here. Init keeps the
 * object across scene loads and sets up on-screen messages, section tabs and the Controller, Rates
 * and Physics pages, then shows the Controller page. The class also runs axis remapping:
 * StartRemapping records every controller axis, and Update waits for one to move far enough,
 * stores its index for the requested axis and saves. Hiding the menu or disabling the component
 * cancels a pending remap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuadMod.Data;

namespace QuadMod.UI
{
    public class UIController : MonoBehaviour
    {
        public enum Section { Controller, Rates, Physics };
        /// <summary>
        /// Indexed by the Section enum value, so its order must match Controller, Rates, Physics.
        /// </summary>
        private GameObject[] _sectionWindows;
        private GameObject _axisRemapper;
        private Button _cancelRemap;
        private Text _remappingLabel;
        private bool _remapping;
        private Preferences.Axis _remapAxis;
        /// <summary>
        /// Axis readings taken when remapping starts; Update measures movement against these rather
        /// than against zero.
        /// </summary>
        float[] _startAxisValues;

        private OnScreenMessage _onScreenMessage;

        /// <summary>
        /// Valid only after Init has assigned _settingsMenu.
        /// </summary>
        public bool SettingsVisible { get { return _settingsMenu.activeSelf; } }

        private GameObject _settingsMenu;

        public void Init()
        {
            GameObject.DontDestroyOnLoad(gameObject);

            _onScreenMessage = transform.Find("Messages").gameObject.AddComponent<OnScreenMessage>();
            _onScreenMessage.Init();

            _settingsMenu = transform.Find("Settings").gameObject;

            var sidePanelPath = "Settings/SidePanel/";
            transform.Find(sidePanelPath + "Header/YouTubeButton").GetComponent<Button>().onClick.AddListener(() => Application.OpenURL("https://www.youtube.com/examplepilot"));
            transform.Find(sidePanelPath + "Header/InstagramButton").GetComponent<Button>().onClick.AddListener(() => Application.OpenURL("https://www.instagram.com/examplepilot"));

            _axisRemapper = transform.Find(sidePanelPath + "Remapping").gameObject;
            _remappingLabel = transform.Find(sidePanelPath + "Remapping/Remapping String").GetComponent<Text>();
            _cancelRemap = transform.Find(sidePanelPath + "Remapping/Cancel").GetComponent<Button>();

            _cancelRemap.onClick.AddListener(() => CancelRemap());
            // The remap panel starts hidden and is shown only while remapping.
            _axisRemapper.SetActive(false);

            // Toggles also fire when turned off; only the one being selected switches section.
            transform.Find(sidePanelPath + "SectionButtons/ControllerButton").GetComponent<Toggle>().onValueChanged.AddListener((bool selected) => { if (selected) ChangeSection(Section.Controller); });
            transform.Find(sidePanelPath + "SectionButtons/RatesButton").GetComponent<Toggle>().onValueChanged.AddListener((bool selected) => { if (selected) ChangeSection(Section.Rates); });
            transform.Find(sidePanelPath + "SectionButtons/PhysicsButton").GetComponent<Toggle>().onValueChanged.AddListener((bool selected) => { if (selected) ChangeSection(Section.Physics); });

            ControllerMenu controlMenu = transform.Find(sidePanelPath + "Settings window/Controls").gameObject.AddComponent<ControllerMenu>();
            RatesMenu ratesMenu = transform.Find(sidePanelPath + "Settings window/Rates").gameObject.AddComponent<RatesMenu>();
            PhysicsMenu physicsMenu = transform.Find(sidePanelPath + "Settings window/Physics").gameObject.AddComponent<PhysicsMenu>();

            // All pages are built before ChangeSection, which needs this array; only the
            // Controller page receives this instance.
            _sectionWindows = new GameObject[] { controlMenu.gameObject, ratesMenu.gameObject, physicsMenu.gameObject };
            controlMenu.Init(this);
            physicsMenu.Init();
            ratesMenu.Init();
            ChangeSection(Section.Controller);
        }

        public void SetMenuVisible(bool visible)
        {
            _settingsMenu.SetActive(visible);
            // Hiding the menu leaves this component enabled, so a pending remap is ended here.
            if (!visible)
            {
                CancelRemap();
            }
        }

        void ChangeSection(Section section)
        {
            for (int i = 0; i < _sectionWindows.Length; i++)
            {
                // Exactly one page is active: the one whose index equals the section's enum value.
                _sectionWindows[i].SetActive((int)section == i);
            }
        }

        void OnDisable()
        {
            CancelRemap();
        }

        /// <summary>
        /// Ends remapping without changing any axis assignment.
        /// </summary>
        void CancelRemap()
        {
            _remapping = false;
            _axisRemapper.SetActive(false);
        }

        public void StartRemapping(Preferences.Axis axis)
        {
            _remapping = true;
            _remapAxis = axis;
            _remappingLabel.text = "Move axis to assign to " + axis.ToString();

            _axisRemapper.SetActive(true);

            // Snapshot of every axis, sized to the controller's current axis count.
            _startAxisValues = new float[Preferences.Controller.axisCount];

            for (int i = 0; i < _startAxisValues.Length; i++)
            {
                _startAxisValues[i] = Preferences.Controller.GetAxis(i);
            }
        }

        void Update()
        {
            if (_remapping)
            {
                for (int i = 0; i < _startAxisValues.Length; i++)
                {
                    // An axis counts as moved when it differs from its snapshot by more than 0.25,
                    // e.g. a throttle resting at -1 that reaches -0.7. Comparing against the
                    // snapshot keeps axes that rest away from centre from being taken as movement.
                    if (Mathf.Abs(Preferences.Controller.GetAxis(i) - _startAxisValues[i]) > 0.25f)
                    {
                        // Stores the controller axis index for the chosen function and saves right
                        // away.
                        Preferences.AxisIds[(int)_remapAxis] = i;
                        Preferences.Save();
                        _remapping = false;
                        _axisRemapper.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the text to the OnScreenMessage component created in Init.
        /// </summary>
        public void ShowMessage(string message)
        {
            _onScreenMessage.DisplayMessage(message);
        }
    }
}
