// Stand-in for the Input System package (UnityEngine.InputSystem): an action bound to one keyboard key fires "performed" when it goes down.
using System;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
        }

        readonly KeyCode key;

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            // Only the key name after the binding's '/' is used; the type, interactions and
            // processors are ignored, and a binding that names no KeyCode never fires.
            key = KeyFor(binding);
        }

        // "<Keyboard>/rightArrow" -> KeyCode.RightArrow; "enter" is the return key.
        static KeyCode KeyFor(string binding)
        {
            string control = binding == null ? "" : binding.Substring(binding.IndexOf('/') + 1);
            if (string.Equals(control, "enter", StringComparison.OrdinalIgnoreCase))
            {
                return KeyCode.Return;
            }
            return Enum.TryParse(control, true, out KeyCode k) && !int.TryParse(control, out _) ? k : KeyCode.None;
        }

        public void Enable()
        {
            enabled = true;
            EngineLoop.BeforeUpdate -= Poll;
            EngineLoop.BeforeUpdate += Poll;
        }

        public void Disable()
        {
            enabled = false;
            EngineLoop.BeforeUpdate -= Poll;
        }

        void Poll()
        {
            if (key != KeyCode.None && Input.GetKeyDown(key))
            {
                try
                {
                    performed?.Invoke(new CallbackContext { action = this });
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Empty here: no pointer or navigation input reaches the UI, unlike the package's module.
    /// </summary>
    public class InputSystemUIInputModule : MonoBehaviour { }
}
