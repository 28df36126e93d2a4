// Stand-in for the Rewired input library: joysticks with axes set by the host, the System player
// and one player, and the connect and disconnect events. Connect, Disconnect, the Joystick
// constructor and SetAxis are host controls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    /// <summary>
    /// Has no fields in this stub; Rewired's event arguments identify the controller by its id,
    /// name and type.
    /// </summary>
    public class ControllerStatusChangedEventArgs : EventArgs
    {
    }

    public class Controller
    {
        public int id { get; protected set; }

        public string name { get; protected set; }

        public Guid hardwareTypeGuid { get; protected set; }
    }

    public class Joystick : Controller
    {
        private readonly float[] _axes;

        public Joystick(int id, string name, Guid hardwareTypeGuid, int axisCount)
        {
            this.id = id;
            this.name = name;
            this.hardwareTypeGuid = hardwareTypeGuid;
            _axes = new float[axisCount];
        }

        public int axisCount { get { return _axes.Length; } }

        /// <summary>
        /// Gives the stored value as it is, the same as GetAxisRaw; in Rewired, GetAxis applies the
        /// axis calibration, such as dead zone and sensitivity, and GetAxisRaw does not.
        /// </summary>
        public float GetAxis(int index) { return _axes[index]; }

        public float GetAxisRaw(int index) { return _axes[index]; }

        public void SetAxis(int index, float value) { _axes[index] = value; }
    }

    public class Player
    {
        public ControllerHelper controllers { get; } = new ControllerHelper();

        public class ControllerHelper
        {
            internal readonly List<Controller> _controllers = new List<Controller>();

            public IEnumerable<Controller> Controllers { get { return _controllers.ToArray(); } }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (removeFromOtherPlayers)
                {
                    foreach (Player player in ReInput.players.AllPlayers)
                        player.controllers._controllers.Remove(controller);
                }
                if (!_controllers.Contains(controller))
                    _controllers.Add(controller);
            }

            public void RemoveController(Controller controller) { _controllers.Remove(controller); }
        }
    }

    public static class ReInput
    {
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static PlayerHelper players { get; } = new PlayerHelper();

        public static ControllerHelper controllers { get; } = new ControllerHelper();

        /// <summary>
        /// Host control: the joystick is listed, starts on the System player, and the connect
        /// event fires.
        /// </summary>
        public static void Connect(Joystick joystick)
        {
            controllers._joysticks.Add(joystick);
            players.AllPlayers[0].controllers.AddController(joystick, true);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs());
        }

        public static void Disconnect(Joystick joystick)
        {
            controllers._joysticks.Remove(joystick);
            foreach (Player player in players.AllPlayers)
                player.controllers.RemoveController(joystick);
            ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs());
        }

        internal static void Clear()
        {
            controllers._joysticks.Clear();
            foreach (Player player in players.AllPlayers)
                player.controllers._controllers.Clear();
        }

        public sealed class PlayerHelper
        {
            // The System player, then the one player.
            public IList<Player> AllPlayers { get; } = new List<Player> { new Player(), new Player() }.AsReadOnly();
        }

        public sealed class ControllerHelper
        {
            internal readonly List<Joystick> _joysticks = new List<Joystick>();

            public IList<Joystick> Joysticks { get { return _joysticks.AsReadOnly(); } }

            public IList<Joystick> GetJoysticks() { return _joysticks.ToArray(); }

            public Joystick GetJoystick(int joystickId) { return _joysticks.FirstOrDefault(j => j.id == joystickId); }
        }
    }
}
