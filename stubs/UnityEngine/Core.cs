// Stand-in for the Unity engine's math, random, debug and attribute types (UnityEngine) that the module calls.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float p_x, float p_y, float p_z)
        {
            x = p_x;
            y = p_y;
            z = p_z;
        }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 operator +(Vector3 p_a, Vector3 p_b) => new(p_a.x + p_b.x, p_a.y + p_b.y, p_a.z + p_b.z);
        public static Vector3 operator -(Vector3 p_a, Vector3 p_b) => new(p_a.x - p_b.x, p_a.y - p_b.y, p_a.z - p_b.z);
        public static Vector3 operator *(Vector3 p_a, float p_b) => new(p_a.x * p_b, p_a.y * p_b, p_a.z * p_b);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public override string ToString() => FormattableString.Invariant($"({x:0.0}, {y:0.0}, {z:0.0})");
    }

    [Serializable]
    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int p_x, int p_y)
        {
            x = p_x;
            y = p_y;
        }

        public static Vector2Int zero => new(0, 0);
    }

    public struct Quaternion
    {
        /// <summary>
        /// Holds only a forward direction, unlike Unity's Quaternion, which stores x, y, z and w
        /// components; LookRotation keeps the vector as given.
        /// </summary>
        public Vector3 Forward;

        public static Quaternion identity => new() { Forward = new Vector3(0f, 0f, 1f) };
        public static Quaternion LookRotation(Vector3 p_forward) => new() { Forward = p_forward };
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float p_time, float p_value)
        {
            time = p_time;
            value = p_value;
        }
    }

    /// <summary>Evaluates by straight lines between the keys, clamped at both ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] p_keys)
        {
            _keys = p_keys.OrderBy(p_key => p_key.time).ToArray();
        }

        /// <summary>
        /// Interpolates linearly between neighbouring keys, unlike Unity, which follows each key's
        /// tangents along a curve.
        /// </summary>
        public float Evaluate(float p_time)
        {
            if (_keys.Length == 0)
                return 0f;
            if (p_time <= _keys[0].time)
                return _keys[0].value;

            for (int i = 1; i < _keys.Length; i++)
            {
                if (p_time <= _keys[i].time)
                {
                    float l_t = (p_time - _keys[i - 1].time) / (_keys[i].time - _keys[i - 1].time);
                    return _keys[i - 1].value + (_keys[i].value - _keys[i - 1].value) * l_t;
                }
            }

            return _keys[^1].value;
        }
    }

    public static class Mathf
    {
        public static int Min(int p_a, int p_b) => Math.Min(p_a, p_b);
        public static float Min(float p_a, float p_b) => Math.Min(p_a, p_b);
        public static int Abs(int p_value) => Math.Abs(p_value);
        public static int FloorToInt(float p_value) => (int)Math.Floor(p_value);
        public static int CeilToInt(float p_value) => (int)Math.Ceiling(p_value);
        public static int RoundToInt(float p_value) => (int)Math.Round(p_value);
    }

    public static class Random
    {
        private static readonly System.Random _random = new();

        /// <summary>
        /// Never returns p_max, unlike Unity's float Random.Range, which includes both ends.
        /// </summary>
        public static float Range(float p_min, float p_max) => p_min + (float)_random.NextDouble() * (p_max - p_min);
        public static int Range(int p_min, int p_max) => _random.Next(p_min, p_max);
    }

    /// <summary>The console: the engine's log goes to standard error, apart from what the host prints.</summary>
    public static class Debug
    {
        public static void Log(object p_message) => Console.Error.WriteLine(p_message);
        public static void LogError(object p_message) => Console.Error.WriteLine("Error: " + p_message);
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Discards both bounds, unlike Unity's RangeAttribute, which keeps them as its min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float p_min, float p_max)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string p_tooltip)
        {
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type Type { get; }

        public RequireComponent(Type p_type)
        {
            Type = p_type;
        }
    }

    /// <summary>Stands in for the editor's inspector and asset loading: sets a serialized field by name.</summary>
    public static class SerializedFields
    {
        public static T Set<T>(this T p_target, string p_field, object p_value)
        {
            for (var l_type = p_target.GetType(); l_type != null; l_type = l_type.BaseType)
            {
                var l_field = l_type.GetField(p_field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (l_field != null)
                {
                    l_field.SetValue(p_target, p_value);
                    return p_target;
                }
            }

            throw new ArgumentException($"{p_target.GetType().Name} has no field {p_field}");
        }
    }
}
