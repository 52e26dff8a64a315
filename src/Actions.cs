using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Something done to the game world, such as placing a character.
    /// </summary>
    public interface IAction
    {
        void Execute();
    }

    public static class Actions
    {
        public static void SendAction(IAction action)
        {
            action.Execute();
        }
    }

    public class CharacterRespawnAction : IAction
    {
        private readonly GameObject player;
        private readonly Vector3 position;
        private readonly Quaternion rotation;

        public CharacterRespawnAction(GameObject player, Vector3 position, Quaternion rotation)
        {
            this.player = player;
            this.position = position;
            this.rotation = rotation;
        }

        public void Execute()
        {
            player.GetComponent<CharacterMovement>().Respawn(position, rotation);
        }
    }
}
