/*
 * Holds one player's score and match statistics and replicates them over Photon. Score, the round
 * flag, bonus points and awards are pushed by RPC when they change. The owner also streams those
 * values and four counters on each serialization. Kill and death records and placed-trap counts
 * are not sent by this class. They feed end-of-match summaries such as most frequent victim,
 * nemesis, worst trap and favourite trap, each found by counting into a dictionary and taking the
 * largest count.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
public class PlayerScore : Photon.PunBehaviour, IScoreHandler, IPunObservable
{
    /// <summary>
    /// Stored as ints in awards, so the list can be sent as an int array.
    /// </summary>
    public enum TrapAwards
    {
        None,
        MostCoins,
        FirstToFinish,
        ClosestToFinish,
        DoubleKill,
        TripleKill,
    };

    public struct KillInteraction
    {
        public string playerName;
        public TrapDefines.TrapType type;
    }

    /// <summary>
    /// Returns a key string for each award; None and any unlisted value give "-".
    /// </summary>
    public static string GetAwardNameString(TrapAwards award)
    {
        switch (award)
        {
            case TrapAwards.MostCoins:
                return "award_name_most_coins";
            case TrapAwards.FirstToFinish:
                return "award_name_first_finish";
            case TrapAwards.ClosestToFinish:
                return "award_name_closest_finish";
            case TrapAwards.DoubleKill:
                return "award_name_double_kill";
            case TrapAwards.TripleKill:
                return "award_name_triple_kill";
        }

        return "-";
    }

    private int score = 0;
    private int bonusPoints = 0;
    /// <summary>
    /// Set by IncrementScore and cleared by DontScore; both send it to all clients together with
    /// score.
    /// </summary>
    private bool scoredLastRound = false;
    public int eliminationCount;
    public int coinsCount;
    public int awardsCount;
    public int survivedCount;
    public List<KillInteraction> kills = new List<KillInteraction>();
    public List<KillInteraction> deaths = new List<KillInteraction>();
    /// <summary>
    /// Kept as ints rather than TrapAwards so RpcSyncAwardList can send it; the Awards property
    /// converts the values back on each read.
    /// </summary>
    private List<int> awards = new List<int>();
    public Dictionary<TrapDefines.TrapType, int> placedTraps = new Dictionary<TrapDefines.TrapType, int>();

    public int Score
    {
        get { return score; }
    }

    public int BonusPoints
    {
        get { return bonusPoints; }
    }

    public bool ScoreLastRound
    {
        get { return scoredLastRound; }
    }

    /// <summary>
    /// Builds a new list on each read, so changing the returned list leaves the stored awards
    /// untouched.
    /// </summary>
    public List<TrapAwards> Awards
    {
        get
        {
            var awardsList = new List<TrapAwards>();
            for (var i = 0; i < awards.Count; i++)
            {
                awardsList.Add((TrapAwards)awards[i]);
            }
            return awardsList;
        }
    }

    public void IncrementScore()
    {
        score++;
        scoredLastRound = true;

        // PhotonTargets.All also runs the RPC on the sender, where it writes back the same values.
        photonView.RPC("RpcSyncScore", PhotonTargets.All, score, scoredLastRound);
    }

    [PunRPC]
    private void RpcSyncScore(int score, bool scoredLastRound)
    {
        this.score = score;
        this.scoredLastRound = scoredLastRound;
    }

    public void GiveAward(TrapAwards award)
    {
        awards.Add((int)award);

        // Sent to Others only, because the local list is already updated. The whole list is sent,
        // so receivers replace theirs instead of appending.
        photonView.RPC("RpcSyncAwardList", PhotonTargets.Others, awards.ToArray());
    }

    public void ResetAwards()
    {
        awards.Clear();

        photonView.RPC("RpcSyncAwardList", PhotonTargets.Others, awards.ToArray());
    }

    [PunRPC]
    private void RpcSyncAwardList(int[] netAwards)
    {
        // Replaces the list as a whole; an empty array clears it.
        awards = new List<int>(netAwards);
    }

    public void DontScore()
    {
        scoredLastRound = false;

        photonView.RPC("RpcSyncScore", PhotonTargets.All, score, scoredLastRound);
    }

    public void SetBonusPointsCount(int count)
    {
        bonusPoints = count;

        photonView.RPC("RpcSyncBonusPoints", PhotonTargets.All, bonusPoints);
    }

    [PunRPC]
    public void RpcSyncBonusPoints(int count)
    {
        bonusPoints = count;
    }

    /// <summary>
    /// Write and read order must match exactly: int, int, bool, then four ints. A new field has to
    /// go at the same position on both sides.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            //We own this player: send the others our data
            stream.SendNext(score);
            stream.SendNext(bonusPoints);
            stream.SendNext(scoredLastRound);
            stream.SendNext(eliminationCount);
            stream.SendNext(coinsCount);
            stream.SendNext(awardsCount);
            stream.SendNext(survivedCount);
        }
        else
        {
            //Network player, receive data
            score = (int)stream.ReceiveNext();
            bonusPoints = (int)stream.ReceiveNext();
            scoredLastRound = (bool)stream.ReceiveNext();
            eliminationCount = (int)stream.ReceiveNext();
            coinsCount = (int)stream.ReceiveNext();
            awardsCount = (int)stream.ReceiveNext();
            survivedCount = (int)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// A null victim is ignored. The kill is stored under the victim's object name, which is what
    /// GetEliminationCount and GetVictimName compare and count.
    /// </summary>
    public void AddPlayerKill(GameObject victim, TrapDefines.TrapType trapType)
    {
        if (victim == null)
        {
            return;
        }

        kills.Add(new KillInteraction
        {
            playerName = victim.name,
            type = trapType,
        });
    }

    public void AddPlayerDeath(GameObject killer, TrapDefines.TrapType trapType)
    {
        // Deaths with no killer, or caused by the GameController object itself, are not recorded,
        // so they count toward neither nemesis nor worst trap.
        if (killer == null || killer == GameController.Instance.gameObject)
        {
            return;
        }

        deaths.Add(new KillInteraction
        {
            playerName = killer.name,
            type = trapType,
        });
    }

    /// <summary>
    /// Counts every kill except those whose victim name equals this object's own name. Example:
    /// kills of A, B and this player give 2.
    /// </summary>
    public int GetEliminationCount()
    {
        var count = 0;

        for (var i = 0; i < kills.Count; i++)
        {
            if (kills[i].playerName.Equals(gameObject.name))
            {
                continue;
            }
            count++;
        }

        return count;
    }

    /// <summary>
    /// Tallies kills per victim name and returns the most frequent one. A tie keeps whichever entry
    /// the dictionary enumerates first, and that order is not guaranteed. With no kills, it returns
    /// "-".
    /// </summary>
    public string GetVictimName()
    {
        var killsDictionary = new Dictionary<string, int>();
        for (var i = 0; i < kills.Count; i++)
        {
            if (killsDictionary.ContainsKey(kills[i].playerName))
            {
                killsDictionary[kills[i].playerName]++;
            }
            else
            {
                killsDictionary.Add(kills[i].playerName, 1);
            }
        }

        var maxKills = -1;
        var victimName = "-";
        foreach (KeyValuePair<string, int> entry in killsDictionary)
        {
            if (entry.Value > maxKills)
            {
                maxKills = entry.Value;
                victimName = entry.Key;
            }
        }

        return victimName;
    }

    /// <summary>
    /// Same tally over deaths, counted by killer name; returns "-" when no deaths were recorded.
    /// </summary>
    public string GetNemesisName()
    {
        var killsDictionary = new Dictionary<string, int>();
        for (var i = 0; i < deaths.Count; i++)
        {
            if (killsDictionary.ContainsKey(deaths[i].playerName))
            {
                killsDictionary[deaths[i].playerName]++;
            }
            else
            {
                killsDictionary.Add(deaths[i].playerName, 1);
            }
        }

        var maxKills = -1;
        var nemesisName = "-";
        foreach (KeyValuePair<string, int> entry in killsDictionary)
        {
            if (entry.Value > maxKills)
            {
                maxKills = entry.Value;
                nemesisName = entry.Key;
            }
        }

        return nemesisName;
    }

    /// <summary>
    /// Most frequent trap type among recorded deaths, or null when there are none.
    /// </summary>
    public TrapDefines.TrapType? GetWorstTrap()
    {
        var trapDictionary = new Dictionary<TrapDefines.TrapType, int>();
        for (var i = 0; i < deaths.Count; i++)
        {
            if (trapDictionary.ContainsKey(deaths[i].type))
            {
                trapDictionary[deaths[i].type]++;
            }
            else
            {
                trapDictionary.Add(deaths[i].type, 1);
            }
        }

        var maxTraps = -1;
        TrapDefines.TrapType? worstTrap = null;
        foreach (KeyValuePair<TrapDefines.TrapType, int> entry in trapDictionary)
        {
            if (entry.Value > maxTraps)
            {
                maxTraps = entry.Value;
                worstTrap = entry.Key;
            }
        }

        return worstTrap;
    }

    public void AddPlacedTrap(TrapDefines.TrapType trapType)
    {
        if (placedTraps.ContainsKey(trapType))
        {
            placedTraps[trapType]++;
        }
        else
        {
            placedTraps.Add(trapType, 1);
        }
    }

    /// <summary>
    /// Number of recorded placements of this type, or zero when none were recorded.
    /// </summary>
    private int GetTrapScore(TrapDefines.TrapType type)
    {
        if (placedTraps.ContainsKey(type))
        {
            return placedTraps[type];
        }
        return 0;
    }

    /// <summary>
    /// Scores each trap type at one point per kill plus half a point per placement and returns the
    /// highest. Example: 2 kills and 1 placement give 2.5, which beats 4 placements with no kills
    /// at 2.0. Because maxTraps starts at -1 and every enum value is scored, a type is returned
    /// even with no data: the first value Enum.GetValues yields. Ties also keep the earlier value.
    /// </summary>
    public TrapDefines.TrapType? GetFavouriteTrap()
    {
        var trapDictionary = new Dictionary<TrapDefines.TrapType, int>();
        for (var i = 0; i < kills.Count; i++)
        {
            if (trapDictionary.ContainsKey(kills[i].type))
            {
                trapDictionary[kills[i].type]++;
            }
            else
            {
                trapDictionary.Add(kills[i].type, 1);
            }
        }

        var maxTraps = -1f;
        TrapDefines.TrapType? favouriteTrap = null;

        foreach (TrapDefines.TrapType trapType in System.Enum.GetValues(typeof(TrapDefines.TrapType)))
        {
            var score = 0f;
            if (trapDictionary.ContainsKey(trapType))
            {
                score += trapDictionary[trapType];
            }
            if (placedTraps.ContainsKey(trapType))
            {
                score += ((float)placedTraps[trapType]) * 0.5f;
            }

            if (score > maxTraps)
            {
                maxTraps = score;
                favouriteTrap = trapType;
            }
        }

        return favouriteTrap;
    }
}
}
