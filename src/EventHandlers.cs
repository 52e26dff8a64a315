namespace com.lordelix.TIAD {
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Trap events, sent to every trap object through ExecuteEvents.
    /// </summary>
    public interface ITrapEventHandler : IEventSystemHandler {
        void DisableBomb();
        void HideTrapForRemoval(bool animate);
        void OnTrapGameStart();
        void OnResetTrap();
    }

    /// <summary>
    /// A placement check: runs its test and shows the result.
    /// </summary>
    public interface IAreaCheckEventHandler : IEventSystemHandler {
        bool PerformCheck();
    }

    public interface ICharacterDismemberHandler : IEventSystemHandler {
        void ApplyDismemberment();
    }

    public interface IEffectEventHandler : IEventSystemHandler {
        void PlayEffect();
    }

    public interface IHatEventsHandler : IEventSystemHandler {
        void OnHitLiquid(GameObject liquid);
    }
}
