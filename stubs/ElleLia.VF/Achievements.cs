// Stand-in for the game's achievements feature (ElleLia.VF.Achievements): a scheme creates its controller, which is
// initialized, reset and attached; Unlock marks it unlocked and detaches it; its state is saved by its register ID.
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Save.Data;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.Achievements.Logic;
using UnityEngine;

namespace ElleLia.VF.Achievements.Data
{
    public abstract class AchievementSchemeSO : ScriptableObject
    {
        public AchievementController CreateController(AchievementControllerArgs p_args) => OnCreateController(p_args);

        protected abstract AchievementController OnCreateController(AchievementControllerArgs p_args);
    }
}

namespace ElleLia.VF.Achievements.Logic
{
    public class AchievementControllerArgs
    {
        public ISceneContainer Container;
        public Data.AchievementSchemeSO Scheme;
    }

    public abstract class AchievementController
    {
        protected ISceneContainer Container { get; }
        public Data.AchievementSchemeSO Scheme { get; }
        public bool IsUnlocked { get; private set; }

        protected AchievementController(AchievementControllerArgs p_args)
        {
            Container = p_args.Container;
            Scheme = p_args.Scheme;
        }

        public abstract void Initialize();
        public abstract void Dispose();
        public abstract void AttachEvents();
        public abstract void DetachEvents();
        public abstract string GetSaveRegisterID();
        public abstract void Save(ISaveRegisterController p_register);
        public abstract void Load(ILoadRegisterController p_register);

        public void ResetProgress() => OnReset();

        protected abstract void OnReset();

        protected void Unlock()
        {
            if (IsUnlocked)
                return;

            IsUnlocked = true;
            DetachEvents();
            Debug.Log($"(Achievements) unlocked: {Scheme.name}");
        }
    }

    public class AchievementsSceneManager : LogicManager<ISceneContainer>
    {
        private static readonly SaveContainerElementRef _saveRef = new("achievements");

        private readonly Data.AchievementSchemeSO[] _schemes;
        private readonly List<AchievementController> _controllers = new();

        public IReadOnlyList<AchievementController> Controllers => _controllers;

        public AchievementsSceneManager(ISceneContainer p_container, params Data.AchievementSchemeSO[] p_schemes) : base(p_container)
        {
            _schemes = p_schemes;
        }

        public void InitializeElement()
        {
            foreach (var l_scheme in _schemes)
            {
                var l_controller = l_scheme.CreateController(new AchievementControllerArgs { Container = Container, Scheme = l_scheme });
                l_controller.Initialize();
                l_controller.ResetProgress();
                l_controller.AttachEvents();
                _controllers.Add(l_controller);
            }

            Container.GetElement<ISaveSceneManager>().SubscribeRegister(_saveRef, Save, Load);
        }

        public void DisposeElement() => _controllers.ForEach(p_controller => p_controller.Dispose());

        private void Save(ISaveRegisterController p_register)
        {
            var l_registers = new Dictionary<string, System.Guid>();
            foreach (var l_controller in _controllers)
            {
                l_registers[l_controller.GetSaveRegisterID()] = p_register.CreateRuntimeRegister(l_controller.GetSaveRegisterID());
                p_register.SubscribeRuntimeRegisterSaveCallback(l_registers[l_controller.GetSaveRegisterID()], l_controller.Save);
            }

            p_register.SetValue(0u, l_registers, true);
        }

        private void Load(ILoadRegisterController p_register)
        {
            var l_registers = p_register.GetValue<Dictionary<string, System.Guid>>(0u);
            foreach (var l_controller in _controllers)
            {
                if (l_registers.TryGetValue(l_controller.GetSaveRegisterID(), out var l_guid))
                    p_register.SubscribeRuntimeRegisterLoadCallback(l_guid, l_controller.Load);
            }
        }
    }
}

namespace ElleLia.VF.Progress.Logic
{
}
