// Stand-in for the Unity Input System (UnityEngine.InputSystem): actions bound to one control path each, and the
// devices' part, where a control path is pressed, held, released or given a value.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal static readonly List<InputAction> all = new();
        internal readonly string path;

        public string name { get; }
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            path = binding;
            all.Add(this);
        }

        public TValue ReadValue<TValue>() where TValue : struct
            => InputSystem.values.TryGetValue(path, out object value) && value is TValue typed ? typed : default;

        public bool IsPressed() => ReadValue<float>() >= 0.5f;

        public string GetBindingDisplayString()
        {
            string control = path.Substring(path.LastIndexOf('/') + 1);
            return control.Length == 1 ? control.ToUpperInvariant() : control;
        }

        internal void Perform() => performed?.Invoke(new CallbackContext());

        public struct CallbackContext { }
    }

    public static class InputSystem
    {
        internal static readonly Dictionary<string, object> values = new();

        public static void Press(string path)
        {
            Hold(path);
            Release(path);
        }

        public static void Hold(string path) => Set(path, 1f);

        public static void Release(string path) => values.Remove(path);

        public static void Set(string path, object value)
        {
            values[path] = value;
            foreach (InputAction action in InputAction.all.Where(a => a.path == path).ToArray()) action.Perform();
        }

        // Delta controls, such as the mouse's movement, go back to zero after each frame.
        internal static void EndFrame()
        {
            foreach (string path in values.Keys.Where(p => p.EndsWith("/delta")).ToArray()) values.Remove(path);
        }
    }
}
