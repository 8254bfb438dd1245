// Stand-in for the Unity engine's UI: texts, images and the controls whose events the scripts rely on.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    // Each listener runs through the host, so an exception in one is printed and the game goes on.
    public class UnityEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> call) { listeners.Add(call); }

        public void Invoke(T arg)
        {
            foreach (Action<T> call in listeners.ToArray())
                Host.Call(() => call(arg));
        }
    }

    /// <summary>
    /// In Unity, UnityEvent is its own class; here it is a UnityEvent&lt;bool&gt;, so its
    /// parameterless listeners are handed a true that they drop.
    /// </summary>
    public class UnityEvent : UnityEvent<bool>
    {
        public void AddListener(Action call) { AddListener(_ => call()); }
        public void Invoke() { Invoke(true); }
    }
}

namespace UnityEngine
{
    public class RectTransform
    {
        public Vector3 anchoredPosition;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = Color.black;
        public RectTransform rectTransform { get; } = new RectTransform();
    }

    public class Image : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }

    // Setting a different value raises onValueChanged, as in Unity.
    public class Toggle : Component
    {
        private bool on = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Component
    {
        private float current;
        public float minValue = 0, maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get { return current; }
            set
            {
                value = Math.Max(minValue, Math.Min(maxValue, value));
                if (current == value)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Component
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }
}
