// Stand-in for Unity UI (UnityEngine.UI), TextMeshPro (TMPro), Unity Localization (UnityEngine.Localization)
// and Unity Splines (UnityEngine.Splines). Nothing is drawn: texts keep their strings, buttons their listeners,
// localized strings are looked up in the module's tsv data, and splines are evaluated along straight segments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Localization;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }

    public class Button : Behaviour
    {
        [NonSerialized] private ButtonClickedEvent _onClick;

        public ButtonClickedEvent onClick => _onClick ??= new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> _listeners = new();

            public void AddListener(Action p_listener) => _listeners.Add(p_listener);
            public void RemoveListener(Action p_listener) => _listeners.Remove(p_listener);
            public void RemoveAllListeners() => _listeners.Clear();

            public void Invoke()
            {
                foreach (var l_listener in _listeners.ToList())
                    l_listener();
            }
        }
    }

    public class LayoutGroup : Behaviour
    {
    }

    /// <summary>No renderer: nothing to lay out.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform p_rectTransform)
        {
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        [UnityEngine.SerializeField] private string _text = "";

        public string text
        {
            get => _text;
            set => _text = value;
        }

        /// <summary>
        /// Ignores the second argument, which in TextMeshPro controls syncing an attached input
        /// field.
        /// </summary>
        public void SetText(string p_text, bool p_syncTextInputBox = true) => _text = p_text;
    }
}

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        private static Dictionary<(string, string), string> _entries;

        [SerializeField] private string _table;
        [SerializeField] private string _entry;

        public LocalizedString(string p_table, string p_entry)
        {
            _table = p_table;
            _entry = p_entry;
        }

        public string GetLocalizedString()
        {
            _entries ??= LoadEntries();
            return _entries.TryGetValue((_table, _entry), out string l_text) ? l_text : _entry;
        }

        private static Dictionary<(string, string), string> LoadEntries()
        {
            var l_entries = new Dictionary<(string, string), string>();
            var l_assembly = typeof(LocalizedString).Assembly;

            // Reads table, entry and text from every embedded .tsv resource and skips lines
            // without exactly three tab-separated columns, unlike Unity Localization, which loads
            // string tables from its own assets.
            foreach (string l_resource in l_assembly.GetManifestResourceNames().Where(p_name => p_name.EndsWith(".tsv")))
            {
                using var l_reader = new StreamReader(l_assembly.GetManifestResourceStream(l_resource));
                for (string l_line = l_reader.ReadLine(); l_line != null; l_line = l_reader.ReadLine())
                {
                    string[] l_columns = l_line.Split('\t');
                    if (l_columns.Length == 3)
                        l_entries[(l_columns[0], l_columns[1])] = l_columns[2];
                }
            }

            return l_entries;
        }
    }

    /// <summary>
    /// A plain serializable class here, unlike Unity Localization, where LocalizeStringEvent is a
    /// component that updates its target when the locale changes.
    /// </summary>
    [Serializable]
    public class LocalizeStringEvent
    {
        [SerializeField] private LocalizedString _stringReference;

        public LocalizedString StringReference => _stringReference;
    }
}

namespace UnityEngine.Splines
{
    [Serializable]
    public class Spline
    {
        [SerializeField] private Vector3[] _knots;

        public Spline(params Vector3[] p_knots)
        {
            _knots = p_knots;
        }

        public Vector3 EvaluatePosition(float p_t)
        {
            (int l_index, float l_t) = Locate(p_t);
            return _knots[l_index] + (_knots[l_index + 1] - _knots[l_index]) * l_t;
        }

        public Vector3 EvaluateTangent(float p_t)
        {
            (int l_index, _) = Locate(p_t);
            return _knots[l_index + 1] - _knots[l_index];
        }

        private (int, float) Locate(float p_t)
        {
            float l_length = 0f;
            for (int i = 1; i < _knots.Length; i++)
                l_length += (_knots[i] - _knots[i - 1]).magnitude;

            float l_distance = Math.Clamp(p_t, 0f, 1f) * l_length;
            for (int i = 1; i < _knots.Length; i++)
            {
                float l_segment = (_knots[i] - _knots[i - 1]).magnitude;
                if (l_distance <= l_segment || i == _knots.Length - 1)
                    return (i - 1, l_segment > 0f ? Math.Min(1f, l_distance / l_segment) : 1f);

                l_distance -= l_segment;
            }

            return (0, 0f);
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] private Spline _spline;

        public Spline Spline => _spline;
    }
}
