/*
 * Runs the end-of-game sequence. On entry it moves each player onto a podium spot and switches to
 * the end camera. It then starts a timed coroutine that announces the winners or a tie, enables
 * input on every client, shows the stats panel, wipes the screen and returns to the lobby. Each
 * client keeps its own playerPodiums list, filled in EnterState and read by DoWinner and
 * RpcShowEndGameStats. The networked steps are sent as RPCs only by the master client, or by the
 * local game in offline mode. Every client then runs the same RPC handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	using UI;
	using statistics;
	
    public class EndGameState : BaseGameState
    {
        [SerializeField]
        Camera endCamera;
        [SerializeField]
        Transform endCameraStatsPos;
        [SerializeField]
        Transform[] playerPositions;
        [SerializeField]
        GameObject[] podiums;
        [SerializeField]
        GameObject endGamePanel;
        [SerializeField]
        Text endGameText;
        [SerializeField]
        Text smallEndGameText;
        [SerializeField]
        AudioSource startSound;
        [SerializeField]
        AudioSource winnerSound;
        [SerializeField]
        AudioSource loserSound;

        /// <summary>
        /// Winner effects are cloned from these templates and placed under the template's own
        /// parent, so the templates themselves stay untouched.
        /// </summary>
        [SerializeField]
        GameObject trophyTemplate;
        [SerializeField]
        ParticleSystem confettiTemplate;

        [SerializeField] private EndGamePanel endGameStatsPanel;

        /// <summary>
        /// One entry per player, in the order PlayerHelper.GetPlayers returned them on entry; this
        /// order also decides the row order of the stats panel data.
        /// </summary>
        List<PodiumData> playerPodiums = new List<PodiumData>();

        protected override GameController.GameState StateType
        {
            get { return GameController.GameState.EndGameState; }
        }

        protected override float TimeLimit
        {
            get { return -1f; }
        }

        // Use this for initialization
        protected void Start()
        {
            
        }

        /// <summary>
        /// Every client builds its podium list, but only the master or offline game moves the
        /// characters, so each one is respawned once.
        /// </summary>
        protected override void EnterState()
        {
            base.EnterState();

            // The wipe is skipped while the waiting overlay is up, and the overlay is then closed,
            // so the screen is not revealed twice.
            if (!WaitingNextRoundOverlay.IsShowing)
            {
                StartCoroutine(ScreenWipe.Instance.ShowScreen());
            }

            WaitingNextRoundOverlay.SetShowing(false);

            MusicController.PlayTheme(MusicController.MusicThemes.EndGame);

            // The main camera is switched off before the end camera is switched on, so only one of
            // them renders the podium scene.
            Camera.main.gameObject.SetActive(false);
            endCamera.gameObject.SetActive(true);
            
            // Player i uses playerPositions[i] and podiums[i], so both arrays need at least one
            // entry per player or the indexing throws.
            int count = 0;
            foreach (GameObject g in PlayerHelper.GetPlayers())
            {
                CharacterMovement cm = g.GetComponent<CharacterMovement>();
                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                {
                    cm.Respawn(playerPositions[count].position, playerPositions[count].rotation);
                }

                PlayerScore score = g.GetComponent<PlayerScore>();
                PodiumData data = new PodiumData() {
                    PlayerScore = score, 
                    PlayerTransform = g.transform, 
                    PodiumTransform = podiums[count].transform
                };
                playerPodiums.Add(data);

                count++;
            }

            StartCoroutine(EndSequence());
        }

        /// <summary>
        /// Runs on every client. In local multiplayer all characters on this machine get input back
        /// and lose invincibility; online, only this client's own player object is changed.
        /// </summary>
        [PunRPC]
        private void RpcEndEnableLocalClientInput()
        {
            if (GameController.IsLocalMultiplayer)
            {
                foreach (GameObject p in PlayerHelper.GetPlayers())
                {
                    ExecuteEvents.Execute<ICharacterEnableInputHandler>(p, null, (x, y) => x.EnableInput(true));
                    ExecuteEvents.Execute<ICharacterStateHandler>(p, null, (x, y) => x.OnSetInvincible(false));
                }
            }
            else
            {
                ExecuteEvents.Execute<ICharacterEnableInputHandler>(NetPlayer.GetLocalPlayerGameObject(), null, (x, y) => x.EnableInput(true));
                ExecuteEvents.Execute<ICharacterStateHandler>(NetPlayer.GetLocalPlayerGameObject(), null, (x, y) => x.OnSetInvincible(false));
            }
        }

        /// <summary>
        /// Timeline from entry: at 2s the winner is shown and input is enabled, at 3.5s the stats
        /// appear, at 21s the screen wipes, and at 23s the master or offline game returns to the
        /// lobby. DoWinner runs on each client that runs this coroutine; the other steps are RPCs
        /// sent by the master, or by the offline game.
        /// </summary>
        IEnumerator EndSequence()
        {
            // Spawning is switched off first, so no player respawns during the celebration.
            PlayerSpawner.SetPlayerSpawnerEnabled(false);

            yield return new WaitForSeconds(2f);

            DoWinner();

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                photonView.RPC("RpcEndEnableLocalClientInput", PhotonTargets.All);
            }

            yield return new WaitForSeconds(1.5f);

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                photonView.RPC("RpcShowEndGameStats", PhotonTargets.All);
            }

            yield return new WaitForSeconds(17.5f);

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                photonView.RPC("RpcEndGameHideScreen", PhotonTargets.All);
            }

            yield return new WaitForSeconds(2f);
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                TIADPhotonManager.Instance.ReturnToLobby();
            }
        }

        [PunRPC]
        private void RpcEndGameHideScreen()
        {
            // As on entry, the wipe is not started while the waiting overlay is showing. The wipe
            // message depends on whether the game is local multiplayer.
            if (!WaitingNextRoundOverlay.IsShowing)
            {
                StartCoroutine(ScreenWipe.Instance.HideScreen(
                                   GameController.IsLocalMultiplayer
                                       ? ScreenWipe.WipeMessageType.LocalMultiplayer
                                       : ScreenWipe.WipeMessageType.RoundEnded));
            }
        }

        /// <summary>
        /// Timing: the camera glides to the stats position over 5.5s. The large title starts fading
        /// at 3s and is gone and deactivated at 4.5s. The small title then fades in from 4.5s to
        /// 6s, so the two never show at once.
        /// </summary>
        [PunRPC]
        private void RpcShowEndGameStats()
        {
            float endCameraDuration = 5.5f;
            float fadeDuration = 1.5f;
            float endGamePanelFadeDelay = 3f;
            
            endCamera.transform.DOMove(endCameraStatsPos.position, endCameraDuration).SetEase(Ease.InOutSine);
            
            endGameText.GetComponent<CanvasGroup>().DOFade(0, fadeDuration).SetDelay(endGamePanelFadeDelay).OnComplete
            (
                () =>
                {
                    endGameText.gameObject.SetActive(false);
                }
            );
            
            // The alpha is set to zero before activating, so the small text cannot flash at full
            // opacity before its delayed fade starts.
            smallEndGameText.GetComponent<CanvasGroup>().alpha = 0;
            smallEndGameText.gameObject.SetActive(true);
            smallEndGameText.GetComponent<CanvasGroup>().DOFade(1f, fadeDuration).SetDelay(endGamePanelFadeDelay + fadeDuration);

            var data = new List<EndGamePanel.EndGameScoreInfo>();
            for (int i = 0; i < playerPodiums.Count; i++)
            {
                var podiumData = playerPodiums[i];
                PlayerScore ps = podiumData.PlayerScore;
                var info = new EndGamePanel.EndGameScoreInfo();
                info.playerName = ps.gameObject.name;
                CharacterCustomise customise = ps.gameObject.GetComponent<CharacterCustomise>();
                info.playerColour = CustomisationOptions.Values.GetAccessoryColour(customise.BodyColor);
                info.points = ps.Score;
                info.survivedCount = ps.survivedCount;
                info.coinsCollected = ps.coinsCount;
                info.awardsCount = ps.awardsCount;
                info.eliminationCount = ps.GetEliminationCount();
                info.victimName = ps.GetVictimName();
                info.nemesisName = ps.GetNemesisName();
                info.weaknessTrap = ps.GetWorstTrap();
                info.favouriteTrap = ps.GetFavouriteTrap();
                
                data.Add(info);
            }

            // The round count is capped at the limit; for example, RoundNumber 11 with RoundLimit
            // 10 passes 10.
            endGameStatsPanel.SetData(data, (Mathf.Min(GameController.Instance.RoundNumber, GameController.Instance.RoundLimit)));
        }

        /// <summary>
        /// Scans the podium scores, keeping the highest and every player tied with it. With scores
        /// 3, 7, 7 the scan adds nobody for 3, clears and adds the first 7, then adds the second 7.
        /// It then sets the text, sounds and effects, and finally bounces the large title up from
        /// zero scale over 0.5s.
        /// </summary>
        void DoWinner()
        {
            endGamePanel.gameObject.SetActive(true);

            List<PlayerScore> winner = new List<PlayerScore>();
            int hiScore = 0;
            for(int i = 0; i < playerPodiums.Count; ++i)
            {
                if(playerPodiums[i].PlayerScore.Score > hiScore)
                {
                    winner.Clear();

                    hiScore = playerPodiums[i].PlayerScore.Score;
                }

                if(playerPodiums[i].PlayerScore.Score == hiScore)
                {
                    winner.Add(playerPodiums[i].PlayerScore);
                }
            }

            // Outside local multiplayer, GamesWon goes up at most once, when any listed winner
            // returns true from HasGameAuthority. The list also holds every player in the tie and
            // all-zero cases. Stats are saved either way.
            if(!GameController.IsLocalMultiplayer)
            {
                foreach (var score in winner)
                {
                    if (score.HasGameAuthority())
                    {
                        Statistics.GameStats.TotalGames.GamesWon++;
                        break;
                    }
                }
            }

            Statistics.SaveStatsData();

            GameObject[] players = PlayerHelper.GetPlayers();
            // This is the all-equal case. With 3 players all on 0 it is the lose message, with all
            // on 5 it is the draw message. A single player on 0 also gets the lose message, but a
            // single player with points goes to the victory branch, because players.Length > 1 is
            // false and hiScore is not 0.
            if(winner.Count == players.Length && (players.Length > 1 || hiScore == 0))
            {
                // Its a tie! nobody wins!
                if(hiScore == 0)
                {
                    loserSound.Play();
                    Text t = smallEndGameText;
                    string s = LocalisationManager.GetLocalisedString("end_game_scores_everyone_loses").ToUpper();
                    endGameText.text = s;
                    t.text = s;
                }
                else
                {
                    winnerSound.Play();
                    Text t = smallEndGameText;
                    string s = LocalisationManager.GetLocalisedString("end_game_scores_everyone_draws").ToUpper();
                    endGameText.text = s;
                    t.text = s;
                }
            }
            else
            {
                // Winner names are joined with " & ", for example "A & B". Each winner gets a
                // confetti burst at height 5.75 above them and a double-size trophy 0.35 back in z
                // with a random tilt of up to 10 degrees on each axis.
                string noms = string.Empty;
                foreach (PlayerScore ps in winner)
                {
                    if (noms != string.Empty)
                    {
                        noms += " & ";
                    }
                    noms += ps.gameObject.name;
                    
                    ParticleSystem confetti = Instantiate(confettiTemplate);
                    confetti.transform.SetParent(confettiTemplate.transform.parent);
                    Vector3 pos = ps.transform.position;
                    pos.y = 5.75f;
                    confetti.transform.position = pos;
                    confetti.gameObject.SetActive(true);
                    confetti.Play();
                    
                    GameObject t = Instantiate(trophyTemplate);
                    t.transform.SetParent(trophyTemplate.transform.parent);
                    t.transform.localScale = new Vector3(2f, 2f, 2f);
                    pos.z -= 0.35f;
                    t.transform.position = pos;
                    t.transform.Rotate(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
                    t.gameObject.SetActive(true);
                }
                winnerSound.Play();

                // The localised template holds <names>, <size>, </size> and <newline> markers. The
                // large text keeps a size tag at 60% of its font size, for example 50 gives 30,
                // and real line breaks. The small text drops the size tags and turns breaks into
                // spaces.
                int fontSizeSmall = (int) (endGameText.fontSize * 0.6f);

                string bothText = LocalisationManager.GetLocalisedString("end_game_scores_player_victory_text");
                bothText = bothText.Replace("<names>", "<color=#FFFFFF>" + noms + "</color>");
                endGameText.text = bothText
                    .Replace("<size>", "<size=" + fontSizeSmall + ">")
                    .Replace("<newline>", "\n");

                smallEndGameText.text = bothText
                    .Replace("<size>", string.Empty)
                    .Replace("<newline>", " ").Replace("</size>", string.Empty);
            }

            endGameText.transform.localScale = Vector3.zero;
            endGameText.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBounce);
        }

        /// <summary>
        /// Links a player's score to their transform and assigned podium. Only PlayerScore is read
        /// in this class.
        /// </summary>
        struct PodiumData
        {
            public Transform PodiumTransform;
            public Transform PlayerTransform;
            public PlayerScore PlayerScore;
        }
    }
}
