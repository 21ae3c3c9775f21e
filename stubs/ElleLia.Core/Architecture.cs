// Stand-in for the maker's framework architecture (ElleLia.Core.Architecture): project, scene and object
// containers holding logic managers, databases of scriptable objects and their IDs. A container calls the
// public InitializeElement, TickElement and DisposeElement that its elements declare.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ElleLia.Core.Architecture.Data;
using UnityEngine;

namespace ElleLia.Core.Architecture.Data
{
    [Serializable]
    public struct UintID : IEquatable<UintID>
    {
        public uint Value;

        public UintID(uint p_value)
        {
            Value = p_value;
        }

        public bool Equals(UintID p_other) => Value == p_other.Value;
        public override bool Equals(object p_other) => p_other is UintID l_id && Equals(l_id);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(UintID p_a, UintID p_b) => p_a.Equals(p_b);
        public static bool operator !=(UintID p_a, UintID p_b) => !p_a.Equals(p_b);
    }

    [Serializable]
    public struct UlongID
    {
        public uint Uint1;
        public uint Uint2;

        public UlongID(uint p_uint1, uint p_uint2)
        {
            Uint1 = p_uint1;
            Uint2 = p_uint2;
        }
    }

    public interface IContainer
    {
        void AddElement(object p_element);
        T GetElement<T>(bool extentedSearch = false);
    }

    public interface IProjectContainer : IContainer
    {
        Databases Databases { get; }
        IObjectContainer Player { get; }
    }

    public interface ISceneContainer : IContainer
    {
        IProjectContainer Project { get; }
    }

    public interface IObjectContainer : IContainer
    {
        ISceneContainer Scene { get; }
        GameObject GameObject { get; }
    }

    public abstract class DatabaseElementSO : ScriptableObject
    {
        [SerializeField] private uint _elementID;

        public UintID ElementID => new(_elementID);
        public virtual string ElementName => name;
    }

    public abstract class DatabaseSO : ScriptableObject
    {
        public abstract IEnumerable<DatabaseElementSO> GetElements();
    }

    public abstract class DatabaseSO<T> : DatabaseSO where T : DatabaseElementSO
    {
        public abstract T[] Elements { get; set; }

        public override IEnumerable<DatabaseElementSO> GetElements() => Elements;
    }

    public class Databases
    {
        private readonly DatabaseSO[] _databases;

        public Databases(params DatabaseSO[] p_databases)
        {
            _databases = p_databases;
        }

        public T GetElement<T>() where T : DatabaseSO => _databases.OfType<T>().First();

        public T[] GetDatabasesOfType<T>(bool p_includeDerived) where T : DatabaseSO =>
            _databases.OfType<T>().Where(p_database => p_includeDerived || p_database.GetType() == typeof(T)).ToArray();

        public T GetDatabaseElement<T>(UintID p_id) where T : DatabaseElementSO =>
            _databases.SelectMany(p_database => p_database.GetElements()).OfType<T>().FirstOrDefault(p_element => p_element.ElementID == p_id);
    }
}

namespace ElleLia.Core.Architecture.Logic
{
    public interface ILogicManager<TContainer> where TContainer : IContainer
    {
        TContainer Container { get; }
    }

    /// <summary>A logic manager registers itself in the container given to its constructor.</summary>
    public abstract class LogicManager<TContainer> : ILogicManager<TContainer> where TContainer : IContainer
    {
        public TContainer Container { get; }

        protected LogicManager(TContainer p_container)
        {
            Container = p_container;
            p_container.AddElement(this);
        }
    }

    public abstract class Container : IContainer
    {
        private readonly List<object> _elements = new();

        protected abstract IContainer Parent { get; }

        public void AddElement(object p_element) => _elements.Add(p_element);

        public T GetElement<T>(bool extentedSearch = false)
        {
            T l_element = _elements.OfType<T>().FirstOrDefault();
            return l_element == null && extentedSearch && Parent != null ? Parent.GetElement<T>(true) : l_element;
        }

        public void InitializeElements() => CallOnElements("InitializeElement");
        public void StartElements() => CallOnElements("StartElement");
        public void TickElements() => CallOnElements("TickElement");
        public void DisposeElements() => CallOnElements("DisposeElement");

        private void CallOnElements(string p_method)
        {
            foreach (object l_element in _elements.ToList())
                l_element.GetType().GetMethod(p_method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)?.Invoke(l_element, null);
        }
    }

    public class ProjectContainer : Container, IProjectContainer
    {
        public Databases Databases { get; }
        public IObjectContainer Player { get; set; }
        protected override IContainer Parent => null;

        public ProjectContainer(Databases p_databases)
        {
            Databases = p_databases;
        }
    }

    public class SceneContainer : Container, ISceneContainer
    {
        public IProjectContainer Project { get; }
        public List<ObjectContainer> Objects { get; } = new();
        protected override IContainer Parent => Project;

        public SceneContainer(IProjectContainer p_project)
        {
            Project = p_project;
        }

        /// <summary>One frame: the scene's elements tick, then every object's.</summary>
        public void Tick()
        {
            TickElements();
            foreach (var l_object in Objects.ToList())
                l_object.TickElements();
        }
    }

    /// <summary>The container of one game object: its installers fill it, the scene ticks it, Destroy disposes it.</summary>
    public class ObjectContainer : MonoBehaviour, IObjectContainer
    {
        private readonly ObjectElements _elements = new();

        public ISceneContainer Scene { get; private set; }
        public GameObject GameObject => gameObject;

        public void AddElement(object p_element) => _elements.AddElement(p_element);
        public T GetElement<T>(bool extentedSearch = false) => _elements.GetElement<T>(extentedSearch);
        internal void TickElements() => _elements.TickElements();

        public void Install(SceneContainer p_scene)
        {
            Scene = p_scene;
            _elements.Scene = p_scene;
            p_scene.Objects.Add(this);

            foreach (var l_installer in gameObject.GetComponentsInChildren<ObjectContainerInstaller>(true))
            {
                l_installer.Container = this;
                l_installer.Install();
            }
        }

        public void Initialize() => _elements.InitializeElements();

        private void OnDestroy()
        {
            _elements.DisposeElements();
            ((SceneContainer)Scene)?.Objects.Remove(this);
        }

        private class ObjectElements : Container
        {
            public ISceneContainer Scene;
            protected override IContainer Parent => Scene;
        }
    }

    public abstract class ObjectContainerInstaller : MonoBehaviour
    {
        public IObjectContainer Container { get; internal set; }

        public abstract void Install();
    }
}

namespace ElleLia.Core.Architecture.Management
{
}

namespace ElleLia.Core.Utils
{
}

namespace ElleLia.Core.Extensions
{
    public static class CollectionExtensions
    {
        public static T GetRandom<T>(this T[] p_array) => p_array[UnityEngine.Random.Range(0, p_array.Length)];
    }
}

namespace ElleLia.Helpers
{
    public delegate float FloatDelegate();

    public delegate bool BoolDelegate<T>(T p_value);

    public enum BoolDelegateOperation
    {
        AND,
        OR
    }

    public static class DelegateExtensions
    {
        /// <summary>The sum of every member's result.</summary>
        public static float InvokeAllMembers(this FloatDelegate p_delegate) =>
            p_delegate.GetInvocationList().Sum(p_member => ((FloatDelegate)p_member)());

        public static bool InvokeAllMembers<T>(this BoolDelegate<T> p_delegate, BoolDelegateOperation p_operation, T p_value)
        {
            var l_results = p_delegate.GetInvocationList().Select(p_member => ((BoolDelegate<T>)p_member)(p_value)).ToList();
            return p_operation == BoolDelegateOperation.AND ? l_results.All(p_result => p_result) : l_results.Any(p_result => p_result);
        }
    }
}

namespace ElleLia.Services
{
}
