// Stand-ins for the maker's input system (ElleLia.Core.Input) and the game's notification, settlement, construction,
// interaction, dialogue and terrain waypoint modules (ElleLia.VF.*), with the state the trade module reads from them.
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Save.Data;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Settlement.Data;
using ElleLia.VF.Terrain.Waypoints.Data;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ElleLia.Core.Input.Logic
{
    public class InputAction
    {
        public event Action OnPerformed;

        internal void Perform() => OnPerformed?.Invoke();
    }

    public class UiInputLayout
    {
        public InputAction ClosePanel { get; } = new();
        public InputAction TradeSubmit { get; } = new();
        public InputAction TradeEqualize { get; } = new();
    }

    public interface IInputSceneManager
    {
        event Func<bool> EnableUiInput;

        UiInputLayout UiInputLayout { get; }
    }

    /// <summary>A UI action is performed only while some member of EnableUiInput enables the UI input.</summary>
    public class InputSceneManager : LogicManager<ISceneContainer>, IInputSceneManager
    {
        public event Func<bool> EnableUiInput;

        public UiInputLayout UiInputLayout { get; } = new();

        public InputSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public bool Perform(InputAction p_action)
        {
            if (EnableUiInput == null || !EnableUiInput.GetInvocationList().Any(p_member => ((Func<bool>)p_member)()))
                return false;

            p_action.Perform();
            return true;
        }
    }
}

namespace ElleLia.VF.Notification.Logic
{
    public interface INotificationSceneManager
    {
        void Show(Sprite p_icon);
    }

    public class NotificationSceneManager : LogicManager<ISceneContainer>, INotificationSceneManager
    {
        public List<Sprite> Shown { get; } = new();

        public NotificationSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public void Show(Sprite p_icon) => Shown.Add(p_icon);
    }
}

namespace ElleLia.VF.Notification.Presentation
{
}

namespace ElleLia.VF.Settlement.Data
{
    public class SettlerSchemeSO : DatabaseElementSO
    {
        [SerializeField] private GameObject _prefab;

        public GameObject Prefab => _prefab;
    }

    public class SettlersDatabaseSO : DatabaseSO<SettlerSchemeSO>
    {
        [field: SerializeField]
        public override SettlerSchemeSO[] Elements { get; set; }
    }

    public class BuildingConfigSO : ScriptableObject
    {
    }
}

namespace ElleLia.VF.Settlement.Logic
{
    public interface IBuildingObjectManager
    {
    }

    public interface IBuildingObjectManager<TConfig> : IBuildingObjectManager, ILogicManager<IObjectContainer>
    {
        TConfig Config { get; }
    }

    public class BuildingObjectManager<TConfig> : LogicManager<IObjectContainer>, IBuildingObjectManager<TConfig>
    {
        public TConfig Config { get; }

        public BuildingObjectManager(IObjectContainer p_container, TConfig p_config) : base(p_container)
        {
            Config = p_config;
        }
    }

    public interface ISettlerAiManager : ILogicManager<IObjectContainer>
    {
    }

    public class SettlerAiManager : LogicManager<IObjectContainer>, ISettlerAiManager
    {
        public SettlerSchemeSO Scheme { get; }

        public SettlerAiManager(IObjectContainer p_container, SettlerSchemeSO p_scheme) : base(p_container)
        {
            Scheme = p_scheme;
        }
    }

    public class AppearingController
    {
        public bool Enabled { get; set; }
    }

    public interface ISettlersSceneManager
    {
        AppearingController AppearingController { get; }

        ISettlerAiManager CreateSettler(SettlerSchemeSO p_scheme, bool p_hidden, Vector3 p_position, bool isMainScene = true);
    }

    /// <summary>Builds settlers from their scheme's prefab; saves which are alive and builds them again on load.</summary>
    public class SettlersSceneManager : LogicManager<ISceneContainer>, ISettlersSceneManager
    {
        private static readonly SaveContainerElementRef _saveRef = new("settlers");

        private readonly List<SettlerAiManager> _settlers = new();

        public AppearingController AppearingController { get; } = new();

        public SettlersSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public void InitializeElement() => Container.GetElement<ISaveSceneManager>().SubscribeRegister(_saveRef, Save, Load);

        public ISettlerAiManager CreateSettler(SettlerSchemeSO p_scheme, bool p_hidden, Vector3 p_position, bool isMainScene = true)
        {
            GameObject l_settler = Object.Instantiate(p_scheme.Prefab);
            l_settler.name = p_scheme.Prefab.name;
            l_settler.SetActive(!p_hidden);
            l_settler.transform.position = p_position;

            var l_container = l_settler.GetComponent<ObjectContainer>();
            l_container.Install((SceneContainer)Container);
            var l_aiManager = new SettlerAiManager(l_container, p_scheme);
            l_container.Initialize();

            _settlers.Add(l_aiManager);
            return l_aiManager;
        }

        private void Save(ISaveRegisterController p_register) =>
            p_register.SetValue(0u, _settlers.Where(p_settler => !p_settler.Container.GameObject.IsDestroyed).Select(p_settler => p_settler.Scheme.ElementID).ToArray(), true);

        private void Load(ILoadRegisterController p_register)
        {
            foreach (var l_id in p_register.GetValue<UintID[]>(0u))
                CreateSettler(Container.Project.Databases.GetDatabaseElement<SettlerSchemeSO>(l_id), true, Vector3.zero);
        }
    }
}

namespace ElleLia.VF.Construction.Logic
{
    public interface IConstruction
    {
        object Implementer { get; }
    }

    public interface IConstructionSceneManager
    {
        event Action<IConstruction> OnConstructionBuilt;
    }

    public class ConstructionSceneManager : LogicManager<ISceneContainer>, IConstructionSceneManager
    {
        public event Action<IConstruction> OnConstructionBuilt;

        public ConstructionSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        /// <summary>Finishes the building on this object; its building manager is the construction's implementer.</summary>
        public void Build(IObjectContainer p_building) =>
            OnConstructionBuilt?.Invoke(new Construction { Implementer = p_building.GetElement<Settlement.Logic.IBuildingObjectManager>() });

        private class Construction : IConstruction
        {
            public object Implementer { get; set; }
        }
    }

    public abstract class ConstructionDefaultImplementerInstaller : ObjectContainerInstaller
    {
    }
}

namespace ElleLia.VF.Interaction.Logic
{
    public interface IInteractableObjectManager : ILogicManager<IObjectContainer>
    {
    }

    public class Interaction
    {
        public IInteractableObjectManager Interactable { get; }

        public Interaction(IInteractableObjectManager p_interactable)
        {
            Interactable = p_interactable;
        }
    }

    public interface IInteractionPlayerManager
    {
        Interaction CurrentInteraction { get; }
    }

    /// <summary>The player's interaction: interacting with an interlocutor starts its dialogue.</summary>
    public class InteractionPlayerManager : LogicManager<IObjectContainer>, IInteractionPlayerManager
    {
        public Interaction CurrentInteraction { get; private set; }

        public InteractionPlayerManager(IObjectContainer p_container) : base(p_container)
        {
        }

        public void Interact(IInteractableObjectManager p_interactable)
        {
            CurrentInteraction = new Interaction(p_interactable);
            if (p_interactable is IInterlocutorInteractableManager l_interlocutor)
                Container.Scene.GetElement<DialoguesSceneManager>().RunDialogue(l_interlocutor);
        }
    }

    public class InteractionInstaller : ObjectContainerInstaller
    {
        public override void Install() => new InteractionPlayerManager(Container);
    }
}

namespace ElleLia.VF.Dialogues.Logic
{
    public interface IInterlocutorInteractableManager : IInteractableObjectManager
    {
        string InteractableName { get; }
        string Conversation { get; }
    }

    public class InterlocutorInteractableManager : LogicManager<IObjectContainer>, IInterlocutorInteractableManager
    {
        public string InteractableName { get; }
        public string Conversation { get; }

        public InterlocutorInteractableManager(IObjectContainer p_container, string p_name, string p_conversation) : base(p_container)
        {
            InteractableName = p_name;
            Conversation = p_conversation;
        }
    }

    /// <summary>An interlocutor: its name and its conversation, a Lua script run when the player talks to it.</summary>
    public class InterlocutorInstaller : ObjectContainerInstaller
    {
        [SerializeField] private string _name;
        [SerializeField] private string _conversation;

        public override void Install() => new InterlocutorInteractableManager(Container, _name, _conversation);
    }

    public interface IDialoguesSceneManager
    {
        event Action OnEndDialogue;
    }

    /// <summary>No dialogue is shown: a conversation runs its script and ends.</summary>
    public class DialoguesSceneManager : LogicManager<ISceneContainer>, IDialoguesSceneManager
    {
        public event Action OnEndDialogue;

        public DialoguesSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public void RunDialogue(IInterlocutorInteractableManager p_interlocutor)
        {
            if (!string.IsNullOrEmpty(p_interlocutor.Conversation))
                Lua.Run(p_interlocutor.Conversation);

            OnEndDialogue?.Invoke();
        }
    }
}

namespace ElleLia.VF.Terrain.Level
{
}

namespace ElleLia.VF.Terrain.Waypoints.Data
{
    public class WaypointDefinitionSO : ScriptableObject
    {
    }

    /// <summary>Where a waypoint definition stands in the scene.</summary>
    public class Waypoint : MonoBehaviour
    {
        [SerializeField] private WaypointDefinitionSO _definition;

        public WaypointDefinitionSO Definition => _definition;
    }
}

namespace ElleLia.VF.Terrain.Waypoints.Logic
{
    public interface IWaypointsSceneManager
    {
        Vector3 GetPosition(WaypointDefinitionSO p_definition);
    }

    public class WaypointsSceneManager : LogicManager<ISceneContainer>, IWaypointsSceneManager
    {
        public WaypointsSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        public Vector3 GetPosition(WaypointDefinitionSO p_definition) =>
            Object.FindObjectsOfType<Waypoint>().First(p_waypoint => p_waypoint.Definition == p_definition).transform.position;
    }
}
