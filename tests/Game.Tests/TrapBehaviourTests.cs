/*
 * Plays each trap type in a small tile scene from the TrapScene base, advancing time with Step and
 * Run imported from Engine. Each test places traps and players, calls Round to start play, then
 * checks timing, kills checked through AssertKilledBy, and that game.ResetAllTraps puts the trap
 * back. The values Write returns for a trap expose what it rolled, such as a fuse. Many checks
 * count frames at 60 a second, so ranges allow a frame or two of drift.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.Engine;
using static com.lordelix.TIAD.TrapDefines;

namespace com.lordelix.TIAD.Tests;

public class TrapBehaviourTests : TrapScene
{
    /// <summary>
    /// Two rotations match when they are within a tenth of a degree.
    /// </summary>
    static bool Near(Quaternion a, Quaternion b) => Quaternion.Angle(a, b) < 0.1f;

    [Fact]
    public void BombCountsDownThenKillsAndClearsAroundIt()
    {
        Scene("fffff");
        GameObject owner = Player(4), victim = Player(0, 1, 1);
        var bomb = Trap<BombTrap>(TrapType.Bomb, 0, owner);
        var pit = Trap<PitTrap>(TrapType.Pit, 1, owner);
        var path = Trap<BouncePath>(TrapType.BouncePath, 1, owner);
        Round();
        // The bomb's fuse is the last value Write gives for it and lies between 5 and 15 s.
        float fuse = (float)Write(bomb).Last();
        Assert.InRange(fuse, 5f, 15f);
        var text = bomb.GetComponentInChildren<Text>();
        var light = bomb.GetComponentInChildren<Image>();
        var tick = bomb.GetComponent<AudioSource>();
        var shown = new List<string> { text.text };
        var pitches = new List<double> { 1 };
        int flips = 0;
        // Runs for the fuse plus half a second at 60 frames a second. It records each new
        // countdown text, each new tick pitch rounded to two places, and every frame in which the
        // light colour changed.
        for (int f = 0; f < (fuse + 0.5f) * 60; f++)
        {
            Color lit = light.color;
            Step();
            if (shown.Last() != text.text) shown.Add(text.text);
            if (pitches.Last() != System.Math.Round(tick.pitch, 2)) pitches.Add(System.Math.Round(tick.pitch, 2));
            if (light.color != lit) flips++;
        }
        // The text is blank until the last four seconds, counts 04 down to 01, then shows XXX on
        // the blast.
        Assert.Equal(new[] { "", "04", "03", "02", "01", "XXX" }, shown);
        // The tick pitch rises 0.05 with each counted second.
        Assert.Equal(new[] { 1, 1.05, 1.1, 1.15, 1.2 }, pitches);
        // The light changes about three times a second, so a 10 s fuse must give 29 to 31 changes.
        Assert.InRange(flips, (int)(fuse * 3) - 1, (int)(fuse * 3) + 1);
        AssertKilledBy(victim, owner, TrapType.Bomb);
        // The blast kills the victim but not its owner. It removes the pit placed beside it and
        // the bomb itself, and leaves the bounce path on the same tile.
        Assert.False(Move(owner).Dead || pit.gameObject.activeSelf || bomb.gameObject.activeSelf);
        Assert.True(path.gameObject.activeSelf);
    }

    [Fact]
    public void MineSteppedOnPopsAndBlowsAfterItsFuse()
    {
        Scene("fff");
        GameObject owner = Player(2), victim = Player(0, 1, 2);
        var mine = Trap<MineTrap>(TrapType.Mine, 0, owner);
        Round();
        float fuse = (float)Write(mine).Last();
        // A mine's fuse is short, 0.5 to 0.7 s.
        Assert.InRange(fuse, 0.5f, 0.7f);
        Transform model = mine.transform.GetChild(1);
        // Reset, DisableBomb and the replay each keep a lit fuse from going off.
        foreach (var stop in new System.Action[] { game.ResetAllTraps, mine.DisableBomb, () => game.EnterState(GameController.GameState.ReplayGame) })
        {
            Put(victim, 0);
            Step();
            stop();
            Run(1f);
            Assert.False(Move(victim).Dead);
            Put(victim, 0, 1, 2);
            game.ResetAllTraps();
            Step();
        }
        // The replay pass left the game in ReplayGame, so play resumes first.
        game.EnterState(GameController.GameState.CharacterGame);
        Put(victim, 0);
        Run(0.3f);
        Assert.True(model.gameObject.activeSelf && mine.GetComponent<AudioSource>().isPlaying && !Move(victim).Dead);
        // 0.3 s after being stepped on, the model has popped up at scale 0.05 with its sound
        // playing, and the victim is still alive.
        Assert.Equal(0.05f, model.localScale.x, 3);
        Run(fuse);
        AssertKilledBy(victim, owner, TrapType.Mine);
        Assert.False(Move(owner).Dead);
    }

    [Fact]
    public void HammerSwingsAndTurnsOnTheSyncedClock()
    {
        Scene("wff");
        var hammer = Trap<HammerTrap>(TrapType.Hammer, 1, Player(2, 1, 3));
        Round();
        var animator = hammer.GetComponentInChildren<Animator>();
        Transform rotator = hammer.transform.GetChild(1);
        var flings = new List<int>();
        var facings = new List<Vector3>();
        var hits = new List<bool>();
        int dust = 0;
        // 660 frames is 11 s, enough for the first swing after its 1 to 2 s delay plus several
        // more.
        for (int f = 1; f <= 660; f++)
        {
            Step();
            // Each new animator trigger is a swing, and its frame is kept.
            if (animator.triggersSet.Count > flings.Count) flings.Add(f);
            int since = flings.Count > 0 ? f - flings[0] : -1;
            // 90 frames into each 2 s period after the first swing, the head's up vector is
            // recorded as its facing.
            if (since % 120 == 90) facings.Add(rotator.rotation * Vector3.up);
            // The swing's ground hit, 0.3 s in: dust and sound only over the floor tile (+x), not the void.
            if (flings.Count > 0 && f - flings.Last() == 20)
            {
                int now = Object.FindObjectsOfType<ParticleSystem>().Count(p => p.isPlaying);
                hits.Add(now > dust && hammer.GetComponent<AudioSource>().isPlaying);
                dust = now;
            }
        }
        // The delay is 1–2 s; no swing at +2 s, when the wall is beside it.
        Assert.InRange(flings[0], 60, 121);
        // Offsets are rounded to the nearest 5 frames: 238 gives (240 / 5) * 5 = 240, and 242
        // gives (244 / 5) * 5 = 240. The later swings fall 4, 6 and 8 s after the first.
        Assert.Equal(new[] { 0, 240, 360, 480 }, flings.Take(4).Select(f => (f - flings[0] + 2) / 5 * 5));
        // Of the first four swings, only the third lands on the floor tile and raises dust and
        // sound.
        Assert.Equal(new[] { false, false, true, false }, hits.Take(4));
        var facing = new[] { Vector3.left, Vector3.forward, Vector3.right, Vector3.back };
        // Between samples the hammer has turned a quarter each time: left, forward, right, back.
        Assert.All(Enumerable.Range(0, 4), i => Assert.True(Vector3.Distance(facing[i], facings[i]) < 0.05f));

        game.ResetAllTraps();
        Run(3f);
        // Reset turns the head back to -90 about x, and no swing follows within 3 s.
        Assert.True(Near(Quaternion.Euler(-90, 0, 0), rotator.localRotation));
        Assert.Equal(flings.Count, animator.triggersSet.Count);
    }

    [Fact]
    public void HammerKillsOnlyOnTheTileItSwingsAt()
    {
        Scene("fff");
        GameObject owner = Player(2, 1, 3), victim = Player(2, 0.5f), beside = Player(0, 0.5f);
        // Turned to swing at +x first.
        Trap<HammerTrap>(TrapType.Hammer, 1, owner, 270f);
        Round();
        // 2.5 s covers the longest 2 s delay plus the 0.3 s until the ground hit.
        Run(2.5f);
        AssertKilledBy(victim, owner, TrapType.Hammer);
        // The character on the other side of the hammer survives the swing.
        Assert.False(Move(beside).Dead);
    }

    [Fact]
    public void PitsOpenOnceWhenSteppedOnAndResetClosed()
    {
        Scene("fff");
        GameObject a = Player(0, 1, 2), b = Player(2, 1, 2);
        var pits = new PitTrap[] { Trap<PitTrap>(TrapType.Pit, 0, a), Trap<LavaTrap>(TrapType.Lava, 2, a) };
        var floors = pits.Select(p => p.transform.GetChild(1)).ToArray();
        Transform lavaPit = pits[1].transform.GetChild(4);
        var particles = pits[1].transform.GetChild(3).GetComponent<ParticleSystem>();
        Round();
        Put(a, 0);
        Put(b, 2);
        Run(0.25f);
        // Within 0.25 s both pits have played their sound and dropped their floor's collider; the
        // lava pit also shows its pool and starts emitting.
        Assert.All(pits, p => Assert.True(p.GetComponent<AudioSource>().isPlaying && !p.transform.GetChild(1).GetComponent<BoxCollider>().enabled));
        Assert.True(lavaPit.gameObject.activeSelf && particles.emission.enabled);
        // The floors have sunk to -0.435, and a second later they have shrunk to nothing.
        Assert.All(floors, t => Assert.Equal(-0.435f, t.localPosition.y, 3));
        Run(1f);
        Assert.All(floors, t => Assert.Equal(Vector3.zero, t.localScale));
        // The plain pit writes 1 as its third value after opening once.
        Assert.Equal(1, Write(pits[0])[2]);

        Put(a, 0, 1, 2);
        Put(b, 2, 1, 2);
        game.ResetAllTraps();
        Step();
        // Reset restores each floor's collider, its position (0, -0.4, 0) and its full scale, and
        // it hides the lava.
        Assert.All(floors, t => Assert.Equal((true, new Vector3(0f, -0.4f, 0f), Vector3.one), (t.GetComponent<BoxCollider>().enabled, t.localPosition, t.localScale)));
        Assert.False(lavaPit.gameObject.activeSelf || particles.gameObject.activeSelf);
    }

    [Fact]
    public void HoppingOntoAPitFallsIntoItsKillZone_OffTheEdgeDiesWithNoKiller()
    {
        Scene("fff");
        GameObject owner = Player(2, 1, 2), victim = Player(0, 0.5f), walker = Player(2, 0.5f);
        Trap<PitTrap>(TrapType.Pit, 1, owner);
        Round();
        // Only the other characters answer the right-key press; the owner stays put.
        Move(owner).EnableInput(false);
        Input.PressKey(Config.User.Keys.RightKey);
        Run(1.5f);
        // The victim hops from tile 0 into the pit on tile 1 and is credited to the pit's owner.
        // The walker goes off the end of the row and dies with no killer and the default trap
        // type.
        AssertKilledBy(victim, owner, TrapType.Pit);
        AssertKilledBy(walker, null, default);
    }

    [Fact]
    public void CharacterOnABouncePathIsCarriedWithIt()
    {
        Scene("f~..");
        GameObject rider = Player(0, 0.5f);
        var path = Trap<BouncePath>(TrapType.BouncePath, 1, rider);
        // The path runs along x from tile 1 to tile 3, starting under the rider's drop point.
        path.startPosition = new Vector3(1f, 0.5f, 0f);
        path.endPosition = new Vector3(3f, 0.5f, 0f);
        Round();
        Put(rider, 1, 0.5f);
        Run(1f);
        // A frame behind the platform at most.
        Assert.True(Vector3.Distance(path.transform.position, rider.transform.position) < 0.05f && rider.transform.position.x > 1.5f);
        Assert.False(Move(rider).Dead);
    }

    [Fact]
    public void CoinIsCollectedOnceAndShowsAgainOnReset()
    {
        Scene("ff");
        GameObject a = Player(0, 1, 2), b = Player(1, 1, 2);
        var coin = Trap<CoinTrap>(TrapType.Coin, 0, a);
        Round();
        Put(a, 0);
        Step();
        Put(b, 0);
        Step();
        // The first character to touch the coin collects it: a gets 1 and b gets none.
        Assert.Equal((1, 0), (a.GetComponent<PlayerCoinCollection>().CoinsCollected, b.GetComponent<PlayerCoinCollection>().CoinsCollected));
        Assert.False(coin.GetComponentInChildren<MeshRenderer>().enabled);

        game.ResetAllTraps();
        // Reset shows the coin again without waiting for a frame.
        Assert.True(coin.GetComponentInChildren<MeshRenderer>().enabled);
    }

    [Fact]
    public void TimedPitsCycleOnTheClockAndSecretPlatformsShowWhileSteppedOn()
    {
        Scene("fffff");
        GameObject a = Player(0, 1, 2), b = Player(4, 1, 2);
        var pits = new[] { Trap<TimedPitTrap>(TrapType.TimedPit, 0, a), Trap<TimedPitTrap>(TrapType.TimedPit, 2, a) };
        // Each timed pit's solid floor is its first non-trigger collider; when that collider is
        // disabled, the pit is open.
        var floors = pits.Select(p => p.GetComponentsInChildren<BoxCollider>().First(c => !c.isTrigger)).ToArray();
        Transform platform = Trap<SecretPlatformTrap>(TrapType.SecretPlatform, 4, a).transform.GetChild(1);
        Vector3 hidden = new Vector3(0f, 0.2f, 0f), full = new Vector3(1f, 0.2f, 1f);
        Round();
        Put(a, 2);
        Run(1f);
        var open = new int[2];
        // 240 frames is 4 s, or two clock cycles.
        for (int f = 0; f < 240; f++)
        {
            Step();
            for (int i = 0; i < 2; i++) open[i] += floors[i].enabled ? 0 : 1;
        }
        // Open for 1 s of each 2, and 0.8 s longer while someone stands in it.
        Assert.InRange(open[0], 118, 122);
        // The pit on tile 2 has a character standing in it, so it is open 120 frames plus 48 (0.8
        // s) in each of two cycles, giving 216.
        Assert.InRange(open[1], 214, 218);

        // Hidden since placement; shown while stepped on, hidden a second after, as often as stepped on.
        Assert.Equal(hidden, platform.localScale);
        for (int i = 0; i < 2; i++)
        {
            Put(b, 4);
            Run(0.5f);
            Assert.Equal(full, platform.localScale);
            Put(b, 4, 1, 2);
            Run(0.9f);
            Assert.Equal(full, platform.localScale);
            Run(0.5f);
            Assert.Equal(hidden, platform.localScale);
        }
        // Reset hides the platform at once even while it is stepped on. The timed floors close
        // within 0.1 s, and the first pit's lid turns back to 270 about x.
        Put(b, 4);
        Run(0.5f);
        game.ResetAllTraps();
        Assert.Equal(hidden, platform.localScale);
        Run(0.1f);
        Assert.All(floors, c => Assert.True(c.enabled));
        Assert.True(Near(Quaternion.Euler(270f, 0f, 0f), pits[0].transform.GetChild(1).localRotation));
    }

    [Fact]
    public void TimedSpikesKillOnlyWhileRaised()
    {
        Scene("fwf");
        GameObject owner = Player(0), victim = Player(2);
        var spikes = Trap<TimedSpikes>(TrapType.TimedSpikes, 1, owner);
        Transform spike = spikes.transform.GetChild(1);
        var touch = spikes.GetComponentInChildren<KillTouch>();
        Round();
        // Steps until the spikes are active, up to 70 frames, then lets them finish rising to
        // 0.15; the next loop waits for them to drop to 0.005.
        for (int f = 0; !touch.Active && f < 70; f++) Step();
        Run(0.3f);
        Assert.Equal(0.15f, spike.localScale.y, 3);
        for (int f = 0; touch.Active && f < 70; f++) Step();
        Run(0.3f);
        Assert.Equal(0.005f, spike.localScale.y, 3);
        // Placed while the spikes are down, the victim lives through 0.2 s and dies once they
        // rise, credited to the owner.
        Put(victim, 1);
        Run(0.2f);
        Assert.False(Move(victim).Dead);
        Run(1f);
        AssertKilledBy(victim, owner, TrapType.TimedSpikes);
        Run(0.5f);
        // A reset while the spikes are raised lowers them at once and leaves them harmless to a
        // newcomer for 0.2 s.
        for (int f = 0; !touch.Active && f < 130; f++) Step();
        game.ResetAllTraps();
        Assert.Equal(new Vector3(1f, 0.005f, 1f), spike.localScale);
        GameObject later = Player(2);
        Put(later, 1);
        Run(0.2f);
        Assert.False(Move(later).Dead);
    }

    [Fact]
    public void PadsShieldBoostAndSlowEveryoneNear()
    {
        Scene("fffffff");
        // The shielded and the fast character hop onto their pads by a key press.
        GameObject onShield = Player(1, 0.5f), above = Player(0.5f, 3f, 0.5f), beside = Player(-1), dead = Player(-0.3f, 3f, 0.3f);
        GameObject fast = Player(4, 0.5f), slow = Player(6, 1, 2);
        var shield = Trap<ShieldTrap>(TrapType.Shield, 0, onShield).GetComponentInChildren<ParticleSystem>();
        var speed = Trap<SpeedTrap>(TrapType.Speed, 3, onShield).GetComponentInChildren<ParticleSystem>();
        var goo = Trap<SlowTrap>(TrapType.Slow, 6, onShield).transform.GetChild(1);
        Round();
        // This character dies before the pads act, so it gets no shield.
        Move(dead).Kill(null, TrapType.Bomb);
        Put(slow, 6);
        Input.PressKey(Config.User.Keys.LeftKey);
        Run(0.4f);
        // The characters on and above the shield pad are shielded; the one beside it and the dead
        // one are not.
        Assert.Equal(new[] { true, true, false, false }, new[] { onShield, above, beside, dead }.Select(p => Move(p).Shielded));
        // The speed pad gives 12 and the goo gives 5; stepping off the goo brings speed back to 8
        // within 0.5 s.
        Assert.Equal((12f, 5f), (Move(fast).Speed, Move(slow).Speed));
        // Used pads stop their particles, and the goo is showing.
        Assert.True(goo.gameObject.activeSelf && !shield.emission.enabled && !speed.emission.enabled);

        // The first kill only uses up the shield; the second one kills.
        Move(onShield).Kill(null, TrapType.Bomb);
        Assert.False(Move(onShield).Dead || Move(onShield).Shielded);
        Move(onShield).Kill(null, TrapType.Bomb);
        Assert.True(Move(onShield).Dead);

        Put(slow, 6, 1, 2);
        Run(0.5f);
        Assert.Equal(8f, Move(slow).Speed);
        game.ResetAllTraps();
        // Reset restores the shield's particles and hides the goo.
        Assert.True(shield.emission.enabled && !goo.gameObject.activeSelf);
    }

    [Fact]
    public void BouncePathFollowsTheSyncedClock()
    {
        Scene("fffff");
        var a = Player(0, 1, 2);
        var path = Trap<BouncePath>(TrapType.BouncePath, 1, a);
        var still = Trap<BouncePath>(TrapType.BouncePath, 3, a);
        path.startPosition = new Vector3(1f, 0.5f, 0f);
        path.endPosition = new Vector3(1f, 0.5f, 4f);
        Round();
        // The Run calls add up: from 1 to 5 s the path is at z 2, 4, 2, 0, 2, moving 2 a second
        // over a 4 s round trip.
        foreach (float z in new[] { 2f, 4f, 2f, 0f, 2f })
        {
            Run(1f);
            Assert.Equal(z, path.transform.position.z, 0.15f);
        }
        // The other path, left with its default ends, stays on its tile.
        Assert.Equal(new Vector3(3f, 0.5f, 0f), still.transform.position);

        // Started late (as a resent game start is), it snaps to the clock; unsynced, it starts over.
        game.ResetAllTraps();
        // Reset puts the path back at its start.
        Assert.Equal(path.startPosition, path.transform.position);
        path.OnTrapGameStart();
        Step();
        // One step after the late start, the path is where the clock puts it, at z = 2.
        Assert.Equal(2f, path.transform.position.z, 0.15f);
        try
        {
            SyncTime.IgnoreSyncing = true;
            game.ResetAllTraps();
            path.OnTrapGameStart();
            Step();
            // With syncing ignored, the path starts from z = 0 instead.
            Assert.Equal(0f, path.transform.position.z, 0.1f);
        }
        finally
        {
            // IgnoreSyncing is static, so it is cleared even when an assertion fails, which keeps
            // later tests synced.
            SyncTime.IgnoreSyncing = false;
        }
    }
}
