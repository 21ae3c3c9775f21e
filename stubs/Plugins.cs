// Stand-ins for three Unity plug-ins: Odin (Sirenix: serialized scriptable objects), Wwise (AK.Wwise.Event: an audio
// event that is only recorded and printed, no sound) and the Dialogue System (PixelCrushers: Lua functions that a
// conversation's script calls by name; a script here is a list of calls such as "start_trade()").
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedScriptableObject : ScriptableObject
    {
    }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute
    {
    }
}

namespace AK.Wwise
{
    [Serializable]
    public class Event
    {
        public static readonly List<string> Posted = new();

        [SerializeField] private string _name;

        public Event(string p_name)
        {
            _name = p_name;
        }

        public void Post(GameObject p_gameObject)
        {
            Posted.Add(_name);
            Console.Error.WriteLine($"(Audio) {_name}");
        }
    }
}

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        private static readonly Dictionary<string, (object, MethodInfo)> _functions = new();

        public static void RegisterFunction(string p_name, object p_target, MethodInfo p_method) => _functions[p_name] = (p_target, p_method);

        public static void UnregisterFunction(string p_name) => _functions.Remove(p_name);

        /// <summary>Runs a script of calls without arguments, one per line or separated by ';'.</summary>
        public static void Run(string p_script)
        {
            foreach (string l_statement in p_script.Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string l_name = l_statement.Trim().TrimEnd(')').TrimEnd('(');
                if (!_functions.TryGetValue(l_name, out var l_function))
                    throw new InvalidOperationException($"Lua: unknown function {l_name}");

                l_function.Item2.Invoke(l_function.Item1, null);
            }
        }
    }

    public static class SymbolExtensions
    {
        public static MethodInfo GetMethodInfo(Expression<Action> p_expression) => ((MethodCallExpression)p_expression.Body).Method;
    }
}
