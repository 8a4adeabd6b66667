// Stand-in for UnityEngine.Events, uGUI (UnityEngine.UI) and TextMeshPro (TMPro): events with listeners, a button,
// a raw image and a text that keep what is set on them; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action listeners;

        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private Action<T0> listeners;

        public void AddListener(Action<T0> call) => listeners += call;
        public void RemoveAllListeners() => listeners = null;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }

    public class UnityEvent<T0, T1>
    {
        private Action<T0, T1> listeners;

        public void AddListener(Action<T0, T1> call) => listeners += call;
        public void RemoveAllListeners() => listeners = null;
        public void Invoke(T0 arg0, T1 arg1) => listeners?.Invoke(arg0, arg1);
    }
}

namespace UnityEngine.UI
{
    public class RawImage : Behaviour
    {
        public Color color = Color.white;
        public Texture texture;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
    }
}
