// Stand-in for the Unity engine: UI components and events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        /// <summary>
        /// Left unset, this colour is all zeros, so alpha is 0, unlike Unity, where a Graphic's
        /// colour starts as white.
        /// </summary>
        public Color color;
    }

    public class Image : Component
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();

        // Listeners added at run time stay on the original
        internal override Component CopyTo(GameObject owner)
        {
            Button copy = (Button)base.CopyTo(owner);
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class Slider : Component
    {
        public float value;
        public float maxValue = 1;
    }

    public class GridLayoutGroup : Component
    {
        public Vector2 cellSize;
    }

    public class ToggleGroup : Component
    {
        internal List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Component
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool on;
        ToggleGroup inGroup;

        public ToggleGroup group
        {
            get { return inGroup; }
            set
            {
                // A null value throws here, and the old group keeps this toggle, unlike Unity,
                // which accepts null and unregisters from the previous group.
                inGroup = value;
                value.toggles.Add(this);
            }
        }

        // Turning one of a group on turns the others off
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                if (on && group != null)
                {
                    foreach (Toggle other in group.toggles)
                    {
                        if (other != this)
                        {
                            other.isOn = false;
                        }
                    }
                }
                onValueChanged.Invoke(on);
            }
        }
    }
}
