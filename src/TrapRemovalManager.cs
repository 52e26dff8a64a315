/*
 * A scene-wide list of traps marked for removal. The first instance to run Start becomes Instance.
 * AddRemovedTrap records each trap once. RemoveAllTraps destroys the recorded traps on the master
 * or offline client, then clears the list on every client.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class TrapRemovalManager : Photon.PunBehaviour
	{
        private static TrapRemovalManager _instance;
        private List<BaseTrap> removedTraps = new List<BaseTrap>();

        public static TrapRemovalManager Instance
        {
            get
            {
                return _instance;
            }
        }

        private void Start()
        {
            // A later instance doesn't take over; Instance stays null until some Start has run.
            if (_instance == null || _instance == this)
            {
                _instance = this;
            }
        }

        public void AddRemovedTrap(BaseTrap trap)
        {
            if (removedTraps.Contains(trap))
                return;

            removedTraps.Add(trap);
        }

        public void RemoveAllTraps()
        {
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                foreach (BaseTrap trap in removedTraps)
                {
                    // Skips traps Unity has already destroyed.
                    if (trap != null && trap.gameObject != null)
                    {
                        trap.DestroyTrap();
                    }
                }
            }

            // Cleared on every client, including ones that destroyed nothing.
            removedTraps.Clear();
        }
    }
}
