// Stand-in for Zenject, the dependency injection plug-in: a container that binds types and instances and builds a
// class through its constructor (arguments first, then bindings; an [InjectOptional] parameter may stay null).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field)]
    public class InjectOptionalAttribute : Attribute
    {
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, object> _instances = new();

        /// <summary>
        /// Always false here; in Zenject it is true while the container only validates bindings.
        /// </summary>
        public bool IsValidating => false;

        public Binder<T> Bind<T>() => new(this);

        public T Resolve<T>() => (T)_instances[typeof(T)];

        internal void Register(Type p_contract, object p_instance) => _instances[p_contract] = p_instance;

        internal object Instantiate(Type p_type, List<object> p_arguments)
        {
            ConstructorInfo l_constructor = p_type.GetConstructors().OrderByDescending(p_ctor => p_ctor.GetParameters().Length).First();
            var l_arguments = new List<object>(p_arguments);
            object[] l_values = l_constructor.GetParameters().Select(p_parameter =>
            {
                object l_argument = l_arguments.FirstOrDefault(p_parameter.ParameterType.IsInstanceOfType);
                if (l_argument != null)
                {
                    l_arguments.Remove(l_argument);
                    return l_argument;
                }

                if (_instances.TryGetValue(p_parameter.ParameterType, out object l_bound))
                    return l_bound;
                if (p_parameter.IsDefined(typeof(InjectOptionalAttribute)))
                    return null;

                throw new InvalidOperationException($"Zenject: cannot resolve {p_parameter.ParameterType.Name} for {p_type.Name}");
            }).ToArray();

            return l_constructor.Invoke(l_values);
        }
    }

    /// <summary>Bind&lt;T&gt;().To&lt;T2&gt;().AsSingle().WithArguments(...).NonLazy() builds the single instance at NonLazy.</summary>
    public class Binder<T>
    {
        private readonly DiContainer _container;
        private readonly List<object> _arguments = new();
        private Type _concrete = typeof(T);

        public Binder(DiContainer p_container)
        {
            _container = p_container;
        }

        public Binder<T> To<TConcrete>() where TConcrete : T
        {
            _concrete = typeof(TConcrete);
            return this;
        }

        public Binder<T> AsSingle() => this;

        public Binder<T> WithArguments(params object[] p_arguments)
        {
            _arguments.AddRange(p_arguments);
            return this;
        }

        public void FromInstance(T p_instance) => _container.Register(typeof(T), p_instance);

        /// <summary>
        /// Builds and registers the instance at once, and AsSingle does nothing; unlike Zenject, a
        /// binding that never reaches NonLazy or FromInstance can never be resolved.
        /// </summary>
        public void NonLazy() => _container.Register(typeof(T), _container.Instantiate(_concrete, _arguments));
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        public void Install(DiContainer p_container)
        {
            Container = p_container;
            InstallBindings();
        }

        public abstract void InstallBindings();

        public virtual void Start()
        {
        }
    }

    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        protected DiContainer Container { get; private set; }

        public void Install(DiContainer p_container)
        {
            Container = p_container;
            InstallBindings();
        }

        public abstract void InstallBindings();
    }
}
