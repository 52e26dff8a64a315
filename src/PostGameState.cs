/*
 * Runs a short post-round handshake led by the master. Each client reports ready one second after
 * entry, and the master waits until the reports match the player list. It then tells every client
 * to reset traps and clear projectiles, waits for a second round of reports, and requests the next
 * state. The counter is reset between the two rounds, and currentStep moves from Initialise to
 * MoveToNextState to Done, so each action happens once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

namespace com.lordelix.TIAD
{
	public class PostGameState : BaseGameState
	{
		protected override GameController.GameState StateType
		{
			get { return GameController.GameState.PostGame; }
		}
		protected override float TimeLimit
		{
			get { return (10f); }
		}

		private int playerCount;

		private Step currentStep;
		private enum Step
		{
			Initialise,
			MoveToNextState,
			Done
		}		
		
		protected override void EnterState ()
		{
			base.EnterState();
			
			// Set up the initial stuff
			currentStep = Step.Initialise;
			playerCount = 0;
			
			StartCoroutine(PostGameCleanup());
			ClearProjectiles();
		}
		
		// First, when everyone can see the board, then they need to get ready for the next level.
		private IEnumerator PostGameCleanup()
		{
			yield return new WaitForSeconds(1f);
			// The report goes only to the master, so only its counter rises.
			photonView.RPC("RpcPostGameClientReady", PhotonTargets.MasterClient);
		}
		
		[PunRPC]
		private void RpcPostGameClientReady()
		{
			++playerCount;
		}

		[PunRPC]
		private void RpcPostGameCleanupTraps()
		{
			GameController.Instance.ResetAllTraps();
			ClearProjectiles();

			photonView.RPC("RpcPostGameClientReady", PhotonTargets.MasterClient);
		}
		
		protected override void Update ()
		{
			base.Update();
			
			if(ActiveState)
			{
				if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
				{
					// With 3 players in the Photon list, three reports are needed in each round.
					if(playerCount >= PhotonNetwork.playerList.Length)
					{
						switch(currentStep)
						{
						case Step.Initialise:
							currentStep = Step.MoveToNextState;
							playerCount = 0;
							photonView.RPC("RpcPostGameCleanupTraps", PhotonTargets.All);
							break;
						case Step.MoveToNextState:
							ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
							currentStep = Step.Done;
							break;
						}
					}
				}
			}
		}

		protected override void ExitState()
		{
			base.ExitState();
			// Traps are reset again on exit, after the reset done during the handshake.
			GameController.Instance.ResetAllTraps();
		}

		private void ClearProjectiles()
		{
			foreach(GameObject projectile in GameObject.FindGameObjectsWithTag(Tags.Projectile))
			{
				projectile.gameObject.SetActive(false);
			}
		}
	}
}
