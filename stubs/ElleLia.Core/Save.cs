// Stand-in for the maker's save system (ElleLia.Core.Save, ElleLia.VF.Save): registers of keyed values with runtime
// child registers and their save, load and post-load callbacks. A save is a tree kept in memory, loaded into a newly
// built scene register by register, in the order the registers were subscribed.
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Save.Data;
using UnityEngine;

namespace ElleLia.Core.Save.Data
{
    [Serializable]
    public class SaveContainerElementRef
    {
        [SerializeField] private string _guid;

        public SaveContainerElementRef(string p_guid)
        {
            _guid = p_guid;
        }

        public string Guid => _guid;
    }
}

namespace ElleLia.Core.Save.Logic
{
    public enum LoadResult
    {
        SUCCESS,
        FAILED
    }

    public interface ISaveRegisterController
    {
        void SetValue<T>(uint p_key, T p_value, bool p_overwrite);
        Guid CreateRuntimeRegister(string p_typeGuid);
        void SubscribeRuntimeRegisterSaveCallback(Guid p_register, Action<ISaveRegisterController> p_callback);
    }

    public interface ILoadRegisterController
    {
        T GetValue<T>(uint p_key = 0u, bool p_required = true);
        void SubscribeRuntimeRegisterLoadCallback(Guid p_register, Action<ILoadRegisterController> p_callback);
        void SubscribeRuntimeRegisterLoadCallback(Action<LoadResult> p_callback);
        void SubscribePostLoadedCallback(Action p_callback);
    }

    public class SaveRegister : ISaveRegisterController, ILoadRegisterController
    {
        private readonly Dictionary<uint, object> _values = new();
        private readonly List<(Guid Id, SaveRegister Register)> _children = new();
        private readonly Dictionary<Guid, Action<ISaveRegisterController>> _saveCallbacks = new();
        private readonly Dictionary<Guid, Action<ILoadRegisterController>> _loadCallbacks = new();
        private readonly List<Action<LoadResult>> _loadedCallbacks = new();
        private List<Action> _postLoadedCallbacks;
        private int _readIndex;

        public void SetValue<T>(uint p_key, T p_value, bool p_overwrite) => _values[p_key] = p_value;

        public Guid CreateRuntimeRegister(string p_typeGuid)
        {
            Guid l_guid = Guid.NewGuid();
            _children.Add((l_guid, new SaveRegister()));
            return l_guid;
        }

        public void SubscribeRuntimeRegisterSaveCallback(Guid p_register, Action<ISaveRegisterController> p_callback) => _saveCallbacks[p_register] = p_callback;

        public T GetValue<T>(uint p_key = 0u, bool p_required = true) => _values.TryGetValue(p_key, out object l_value) ? (T)l_value : default;

        public void SubscribeRuntimeRegisterLoadCallback(Guid p_register, Action<ILoadRegisterController> p_callback) => _loadCallbacks[p_register] = p_callback;

        public void SubscribeRuntimeRegisterLoadCallback(Action<LoadResult> p_callback) => _loadedCallbacks.Add(p_callback);

        public void SubscribePostLoadedCallback(Action p_callback) => _postLoadedCallbacks.Add(p_callback);

        /// <summary>The next runtime child register, in the order they were saved; null after the last.</summary>
        internal SaveRegister ReadNextRuntimeRegister() => _readIndex < _children.Count ? _children[_readIndex++].Register : null;

        internal void Save(Action<ISaveRegisterController> p_callback)
        {
            p_callback(this);
            for (int i = 0; i < _children.Count; i++)
            {
                if (_saveCallbacks.TryGetValue(_children[i].Id, out var l_callback))
                    _children[i].Register.Save(l_callback);
            }
        }

        internal void Load(Action<ILoadRegisterController> p_callback, List<Action> p_postLoadedCallbacks)
        {
            _loadCallbacks.Clear();
            _loadedCallbacks.Clear();
            _readIndex = 0;
            _postLoadedCallbacks = p_postLoadedCallbacks;

            p_callback(this);
            foreach (var (l_id, l_register) in _children)
            {
                if (_loadCallbacks.TryGetValue(l_id, out var l_callback))
                    l_register.Load(l_callback, p_postLoadedCallbacks);
            }

            foreach (var l_callback in _loadedCallbacks.ToList())
                l_callback(LoadResult.SUCCESS);
        }
    }

    public interface ISaveSceneManager
    {
        void SubscribeRegister(SaveContainerElementRef p_ref, Action<ISaveRegisterController> p_save, Action<ILoadRegisterController> p_load);
        void UnsubscribeRegister(SaveContainerElementRef p_ref, Action<ISaveRegisterController> p_save, Action<ILoadRegisterController> p_load);
    }

    public class SaveSceneManager : LogicManager<ISceneContainer>, ISaveSceneManager
    {
        private readonly List<(string Guid, Action<ISaveRegisterController> Save, Action<ILoadRegisterController> Load)> _registers = new();

        public SaveSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public void SubscribeRegister(SaveContainerElementRef p_ref, Action<ISaveRegisterController> p_save, Action<ILoadRegisterController> p_load) =>
            _registers.Add((p_ref.Guid, p_save, p_load));

        public void UnsubscribeRegister(SaveContainerElementRef p_ref, Action<ISaveRegisterController> p_save, Action<ILoadRegisterController> p_load) =>
            _registers.RemoveAll(p_register => p_register.Guid == p_ref.Guid);

        public Dictionary<string, SaveRegister> Save()
        {
            var l_save = new Dictionary<string, SaveRegister>();
            foreach (var (l_guid, l_saveCallback, _) in _registers)
            {
                l_save[l_guid] = new SaveRegister();
                l_save[l_guid].Save(l_saveCallback);
            }

            return l_save;
        }

        public void Load(Dictionary<string, SaveRegister> p_save)
        {
            var l_project = Container.Project.GetElement<VF.Save.Logic.SaveProjectManager>();
            var l_postLoadedCallbacks = new List<Action>();
            l_project.IsLoadingGame = true;

            foreach (var (l_guid, _, l_loadCallback) in _registers.ToList())
            {
                if (p_save.TryGetValue(l_guid, out SaveRegister l_register))
                    l_register.Load(l_loadCallback, l_postLoadedCallbacks);
            }

            foreach (var l_callback in l_postLoadedCallbacks)
                l_callback();

            l_project.IsLoadingGame = false;
        }
    }
}

namespace ElleLia.VF.Save.Logic
{
    public interface ISaveProjectManager
    {
        bool IsLoadingGame { get; }
    }

    public class SaveProjectManager : LogicManager<IProjectContainer>, ISaveProjectManager
    {
        public bool IsLoadingGame { get; set; }

        public SaveProjectManager(IProjectContainer p_container) : base(p_container)
        {
        }
    }
}
