// Stand-in for the Unity engine (not Unity itself): events, UI components, the analytics service
// (recorded and printed, nothing is sent) and the assertions namespace.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase {
        internal abstract UnityEventBase Copy();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke() {
            foreach (var call in listeners.ToArray()) call();
        }

        internal override UnityEventBase Copy() {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            copy.listeners = new List<UnityAction>(listeners);
            return copy;
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
    }

    public class Image : Graphic {
        public Sprite sprite;
    }

    public class Text : Graphic {
        public string text = "";
    }

    public class Button : Behaviour {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.Analytics {
    public enum AnalyticsResult { Ok }

    /// <summary>Stand-in for the analytics service: each event is recorded and printed on one line.</summary>
    public static class AnalyticsEvent {
        static readonly List<(string name, IDictionary<string, object> data)> sent = new List<(string, IDictionary<string, object>)>();

        static AnalyticsResult Send(string name, IDictionary<string, object> data) {
            sent.Add((name, data));
            Console.WriteLine("analytics: " + name + (data == null ? "" : " " + string.Join(" ", data.Select(p => p.Key + "=" + p.Value))));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult GameStart(IDictionary<string, object> eventData = null) => Send("game_start", eventData);
        /// <summary>
        /// The level name is appended to the event name here, whereas Unity's AnalyticsEvent sends
        /// a plain level_start event that carries the name as a parameter.
        /// </summary>
        public static AnalyticsResult LevelStart(string levelName, IDictionary<string, object> eventData = null) => Send("level_start " + levelName, eventData);
        public static AnalyticsResult LevelComplete(string levelName, IDictionary<string, object> eventData = null) => Send("level_complete " + levelName, eventData);
        public static AnalyticsResult LevelFail(string levelName, IDictionary<string, object> eventData = null) => Send("level_fail " + levelName, eventData);
        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null) => Send(customEventName, eventData);
    }
}

namespace UnityEngine.Assertions {
    /// <summary>Present so that scripts may import the namespace; the scripts call none of it.</summary>
    public static class Assert { }
}
