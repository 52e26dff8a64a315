using UnityEngine;

namespace com.lordelix.TIAD
{
    public static class PhotonExtensions
    {
        /// <summary>
        /// True when the object belongs to a player on this machine.
        /// </summary>
        public static bool HasGameAuthority(this Component component)
        {
            PhotonView view = component as PhotonView;
            if (view == null)
            {
                view = component.GetComponent<PhotonView>();
            }
            return view != null && view.isMine;
        }

        /// <summary>
        /// True on the machine that runs the game's rules.
        /// </summary>
        public static bool isServer(this Component component)
        {
            return PhotonNetwork.isMasterClient;
        }
    }
}
