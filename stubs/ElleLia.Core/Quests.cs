// Stand-in for the maker's quest system (ElleLia.Core.Quests) and its localization lookup: quest nodes started
// with the player's container (initialized, reset, enabled; disabled once they complete), logic nodes executed,
// objectives published, and each node's save register kept by its GUID.
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Save.Data;
using ElleLia.Core.Save.Logic;
using UnityEngine;
using UnityEngine.Localization;

namespace ElleLia.Core.Quests.Logic
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeGroupAttribute : Attribute
    {
        public NodeGroupAttribute(string p_group)
        {
        }
    }

    public static class LocalizationManager
    {
        public static string GetLocalizedText(string p_table, string p_key) => new LocalizedString(p_table, p_key).GetLocalizedString();
    }

    public abstract class LogicNode : ScriptableObject
    {
        public void Execute(IObjectContainer p_playerContainer) => OnExecute(p_playerContainer);

        protected abstract void OnExecute(IObjectContainer p_playerContainer);
    }

    public abstract class QuestNode : ScriptableObject
    {
        internal event Action<QuestNode> OnUpdate;
        internal event Action<QuestNode> OnProcess;

        internal string SaveGuid => SaveRegisterGuid();

        internal void Initialize(IObjectContainer p_playerContainer) => OnInitialize(p_playerContainer);
        internal void Enable(IObjectContainer p_playerContainer) => OnEnabled(p_playerContainer);
        internal void Disable(IObjectContainer p_playerContainer) => OnDisabled(p_playerContainer);
        internal void Reset() => ResetData();
        internal void Save(ISaveRegisterController p_register) => OnSave(p_register);
        internal void Load(ILoadRegisterController p_register) => OnLoad(p_register);

        protected abstract void OnInitialize(IObjectContainer p_playerContainer);
        protected abstract void OnEnabled(IObjectContainer p_playerContainer);
        protected abstract void OnDisabled(IObjectContainer p_playerContainer);

        protected virtual void ResetData()
        {
        }

        public abstract string GetObjectiveText();

        protected abstract string SaveRegisterGuid();

        protected virtual void OnSave(ISaveRegisterController p_register)
        {
        }

        protected virtual void OnLoad(ILoadRegisterController p_register)
        {
        }

        protected void PublishOnUpdate() => OnUpdate?.Invoke(this);

        protected void PublishOnProcess() => OnProcess?.Invoke(this);
    }

    public class QuestsSceneManager : LogicManager<ISceneContainer>
    {
        private static readonly SaveContainerElementRef _saveRef = new("quests");

        private readonly List<QuestNode> _nodes = new();
        private readonly HashSet<QuestNode> _completed = new();

        public IReadOnlyList<QuestNode> Nodes => _nodes;

        public QuestsSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public void InitializeElement() => Container.GetElement<ISaveSceneManager>().SubscribeRegister(_saveRef, Save, Load);

        public bool IsCompleted(QuestNode p_node) => _completed.Contains(p_node);

        public void StartNode(QuestNode p_node)
        {
            _nodes.Add(p_node);
            p_node.Initialize(Container.Project.Player);
            p_node.Reset();
            p_node.OnUpdate += p_updated => Debug.Log($"(Quests) {p_updated.GetObjectiveText()}");
            p_node.OnProcess += Complete;
            p_node.Enable(Container.Project.Player);
        }

        public void Execute(LogicNode p_node) => p_node.Execute(Container.Project.Player);

        private void Complete(QuestNode p_node)
        {
            if (!_completed.Add(p_node))
                return;

            p_node.Disable(Container.Project.Player);
            Debug.Log($"(Quests) completed: {p_node.GetObjectiveText()}");
        }

        private void Save(ISaveRegisterController p_register)
        {
            var l_registers = new Dictionary<string, Guid>();
            foreach (var l_node in _nodes.Where(p_node => p_node.SaveGuid != null))
            {
                l_registers[l_node.SaveGuid] = p_register.CreateRuntimeRegister(l_node.SaveGuid);
                p_register.SubscribeRuntimeRegisterSaveCallback(l_registers[l_node.SaveGuid], l_node.Save);
            }

            p_register.SetValue(0u, l_registers, true);
            p_register.SetValue(1u, _completed.Select(p_node => p_node.SaveGuid).ToArray(), true);
        }

        private void Load(ILoadRegisterController p_register)
        {
            var l_registers = p_register.GetValue<Dictionary<string, Guid>>(0u);
            string[] l_completed = p_register.GetValue<string[]>(1u);

            foreach (var l_node in _nodes.Where(p_node => p_node.SaveGuid != null && l_registers.ContainsKey(p_node.SaveGuid)))
            {
                p_register.SubscribeRuntimeRegisterLoadCallback(l_registers[l_node.SaveGuid], l_node.Load);
                if (l_completed.Contains(l_node.SaveGuid))
                    Complete(l_node);
            }
        }
    }
}
