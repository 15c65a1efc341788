// Stand-in for the input package (UnityEngine.InputSystem): actions whose value the host sets.
// Host side: action.Perform(value) raises started (when it was waiting) and performed with that value;
// action.Cancel() raises canceled and sets the value back to its default; PlayerInput.Send("Move", value) delivers
// the "OnMove(InputValue)" message to the player's GameObject (the package's Send Messages behaviour).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }
    public enum InputActionType { Value, Button, PassThrough }
    public enum PlayerNotifications { SendMessages, BroadcastMessages, InvokeUnityEvents, InvokeCSharpEvents }

    public partial class InputAction
    {
        object current;
        int performedFrame = -1, canceledFrame = -1;

        /// <summary>
        /// The binding, interactions, processors and expected control type are dropped here, while
        /// the package's constructor keeps them on the action.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
        }

        public string name { get; private set; }
        public InputActionType type { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled { get { return phase != InputActionPhase.Disabled; } }
        public bool triggered { get { return performedFrame == Time.frameCount; } }
        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() { if (phase == InputActionPhase.Disabled) phase = InputActionPhase.Waiting; }
        public void Disable() { phase = InputActionPhase.Disabled; }
        /// <summary>
        /// A stored value of another type gives default(TValue) here, both on the action and in
        /// CallbackContext.ReadValue, where the package throws InvalidOperationException instead.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct { return current is TValue ? (TValue)current : default(TValue); }
        public object ReadValueAsObject() { return current; }
        public bool IsPressed() { return Pressed(current); }
        /// <summary>
        /// Here this is true on the frame of any Perform, even with a value under the press point,
        /// while the package checks that the value crossed the button press threshold.
        /// </summary>
        public bool WasPressedThisFrame() { return performedFrame == Time.frameCount; }
        public bool WasPerformedThisFrame() { return performedFrame == Time.frameCount; }
        public bool WasReleasedThisFrame() { return canceledFrame == Time.frameCount; }

        internal static bool Pressed(object v)
        {
            if (v is bool) return (bool)v;
            if (v is float) return Math.Abs((float)v) >= 0.5f;
            if (v is Vector2) return ((Vector2)v).magnitude >= 0.5f;
            return v != null;
        }

        // Host side
        public void Perform(object value)
        {
            // Perform and Cancel raise their events whatever the phase, even on a disabled action,
            // which the package never does.
            current = value;
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed)
            {
                phase = InputActionPhase.Started;
                started?.Invoke(new CallbackContext(this, InputActionPhase.Started, value));
            }
            phase = InputActionPhase.Performed;
            performedFrame = Time.frameCount;
            performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed, value));
        }
        public void Cancel()
        {
            object old = current;
            current = null;
            phase = InputActionPhase.Waiting;
            canceledFrame = Time.frameCount;
            canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled, null));
        }

        public partial struct CallbackContext
        {
            readonly InputAction owner;
            readonly InputActionPhase ph;
            readonly object value;

            /// <summary>Host side: a callback as the package would hand it to a listener.</summary>
            public CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                owner = action; ph = phase; this.value = value;
            }

            public InputAction action { get { return owner; } }
            public InputActionPhase phase { get { return ph; } }
            public bool started { get { return ph == InputActionPhase.Started; } }
            public bool performed { get { return ph == InputActionPhase.Performed; } }
            public bool canceled { get { return ph == InputActionPhase.Canceled; } }
            public double time { get { return Time.unscaledTime; } }
            public TValue ReadValue<TValue>() where TValue : struct { return value is TValue ? (TValue)value : default(TValue); }
            public object ReadValueAsObject() { return value; }
            public bool ReadValueAsButton() { return Pressed(value); }
        }
    }

    public partial class InputValue
    {
        readonly object value;
        public InputValue(object value) { this.value = value; }
        public TValue Get<TValue>() { return value is TValue ? (TValue)value : default(TValue); }
        public object Get() { return value; }
        public bool isPressed { get { return InputAction.Pressed(value); } }
    }

    public partial class InputActionMap
    {
        readonly List<InputAction> list = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; private set; }
        public IReadOnlyList<InputAction> actions { get { return list; } }
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value) { var a = new InputAction(name, type); list.Add(a); return a; }
        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            var a = list.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + nameOrId + "'");
            return a;
        }
        public InputAction this[string actionNameOrId] { get { return FindAction(actionNameOrId, true); } }
        public void Enable() { foreach (var a in list) a.Enable(); }
        public void Disable() { foreach (var a in list) a.Disable(); }
    }

    public partial class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps { get { return maps; } }
        public InputActionMap AddActionMap(string name) { var m = new InputActionMap(name); maps.Add(m); return m; }
        /// <summary>
        /// throwIfNotFound is ignored and the name must match exactly, while the package matches
        /// map names case-insensitively and throws ArgumentException when asked.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) { return maps.FirstOrDefault(m => m.name == nameOrId); }
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            string map = null, action = actionNameOrId;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0) { map = actionNameOrId.Substring(0, slash); action = actionNameOrId.Substring(slash + 1); }
            var a = maps.Where(m => map == null || m.name == map).Select(m => m.FindAction(action)).FirstOrDefault(x => x != null);
            if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "'");
            return a;
        }
        public InputAction this[string actionNameOrId] { get { return FindAction(actionNameOrId, true); } }
        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
    }

    public partial class InputActionReference : ScriptableObject
    {
        public InputAction action { get; set; }
        public static InputActionReference Create(InputAction action) { var r = CreateInstance<InputActionReference>(); r.action = action; return r; }
    }

    public partial class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
        public PlayerNotifications notificationBehavior { get; set; }
        public string currentControlScheme { get; set; } = "Keyboard&Mouse";
        public string defaultActionMap { get; set; }
        public InputActionMap currentActionMap { get; set; }
        public int playerIndex { get; set; }
        public bool inputIsActive { get { return isActiveAndEnabled; } }
        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            // Only the map reference changes here and no map is enabled or disabled, while the
            // package disables the old map and enables the new one.
            if (actions != null) currentActionMap = actions.FindActionMap(mapNameOrId);
        }
        public void ActivateInput() { enabled = true; }
        public void DeactivateInput() { enabled = false; }

        /// <summary>Host side: the package's Send Messages behaviour, "On" + action name with an InputValue.</summary>
        public void Send(string actionName, object value)
        {
            if (!isActiveAndEnabled) return;
            var msg = "On" + actionName;
            var v = new InputValue(value);
            // Unity events and C# events are never raised here: every behaviour other than
            // broadcasting sends the message to this GameObject.
            if (notificationBehavior == PlayerNotifications.BroadcastMessages) gameObject.BroadcastMessage(msg, v, SendMessageOptions.DontRequireReceiver);
            else gameObject.SendMessage(msg, v, SendMessageOptions.DontRequireReceiver);
        }
    }
}
