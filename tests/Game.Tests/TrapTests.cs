/*
 * Tests for traps and placement markers, run on a one-row level built from a string of tile
 * characters. TrapScene's Scene must run first: it builds the controller, the replay, state and
 * removal components, and the level, and stores the controller in game for later calls such as
 * Round. Player and Trap spawn through PhotonNetwork.Instantiate the way live play does, so trap
 * ownership, owner colours, stats and replacement all take the normal path. Write captures what a
 * trap sends over the network, so a second copy can be fed with it and compared.
 */
using System.Linq;
using com.lordelix.TIAD.Example;
using UnityEngine;
using Xunit;
using static UnityEngine.Engine;
using static com.lordelix.TIAD.TrapDefines;

namespace com.lordelix.TIAD.Tests;

// A row of tiles along x from LevelGeneration, traps spawned through Photon, characters from the player prefab.
public abstract class TrapScene : EngineTest
{
    /// <summary>
    /// Set by Scene; Round and the ownership asserts read it, so Scene must run before them.
    /// </summary>
    protected GameController game;

    // One tile per character: . void, f floor, w wall, l lava, ~ water, s start.
    protected void Scene(string row)
    {
        game = Scenes.MakeController<GameController>();
        game.gameObject.AddComponent<CharacterGameState>();
        game.gameObject.AddComponent<ReplaySystem>();
        Wiring.Make<TrapRemovalManager>("TrapRemovalManager");
        // One row high and row.Length wide, so the tile at index x sits under world x.
        var tiles = new byte[1, row.Length];
        // The stored byte is the character's position in the lookup string, so 'f' becomes 1 and
        // 's' becomes 6.
        for (int i = 0; i < row.Length; i++) tiles[0, i] = (byte)".fwl~gs".IndexOf(row[i]);
        new GameObject("Level").AddComponent<LevelGeneration>().GenerateNextLevel(new LevelData("row", tiles, LevelGeneration.TileSet.Grass), true);
        Scenes.Register();
        // Lets the scene advance once, after registration, before a test places anything.
        Step();
    }

    protected static GameObject Player(float x, float y = 1f, float z = 0f)
    {
        // Spawned at the origin and then respawned at the target, so the movement component places
        // the character itself.
        var p = PhotonNetwork.Instantiate(Scenes.PlayerPrefab, Vector3.zero, Quaternion.identity, 0);
        Put(p, x, y, z);
        return p;
    }

    protected static void Put(GameObject p, float x, float y = 1f, float z = 0f) => Move(p).Respawn(new Vector3(x, y, z), Quaternion.identity);

    protected static CharacterMovement Move(GameObject p) => p.GetComponent<CharacterMovement>();

    // As a placement does: the prefab cloned through Photon at the snapped pose, then given its owner.
    protected static T Trap<T>(TrapType type, float x, GameObject owner, float yaw = 0f) where T : BaseTrap
    {
        // The height comes from the trap type's data rather than the caller, and yaw only rotates
        // about the vertical axis.
        var trap = PhotonNetwork.Instantiate(Prefabs.Get(type).name, new Vector3(x, GetTrapData(type).YPos, 0f), Quaternion.Euler(0f, yaw, 0f), 0).GetComponent<T>();
        // The owner is assigned after the clone exists, the same order the comment above gives for
        // a placement.
        trap.Owner = owner.GetComponent<PhotonView>();
        return trap;
    }

    // Traps land, then the round starts every trap.
    protected void Round()
    {
        // Tests assert a trap's placement effects only after 1.5 seconds, so this wait covers
        // landing before the state change.
        Run(1.5f);
        game.EnterState(GameController.GameState.CharacterGame);
    }

    protected static object[] Write(BaseTrap trap)
    {
        // A writing stream; the returned values can be fed to a reading stream on another copy.
        var stream = new PhotonStream(true);
        trap.OnPhotonSerializeView(stream, default);
        return stream.ToArray();
    }

    /// <summary>
    /// Reads the first renderer's instance material, where the owner tint is expected, not the
    /// shared prefab material.
    /// </summary>
    protected static Color Shown(BaseTrap trap) => trap.GetComponentsInChildren<MeshRenderer>()[0].material.color;

    protected static void AssertKilledBy(GameObject victim, GameObject killer, TrapType type)
    {
        var tracker = victim.GetComponent<PlayerKillTracker>();
        Assert.True(Move(victim).Dead);
        // Comparing one tuple checks the killer and the trap type together.
        Assert.Equal((killer, type), (tracker.Killer, tracker.KillerTrapType));
    }
}

public class TrapPlacementTests : TrapScene
{
    /// <summary>
    /// Two distinct instances; asserts compare by reference which of them a check applied.
    /// </summary>
    static readonly Material ok = new Material(), fail = new Material();

    // A check as its marker prefab holds it: the main renderer, the box renderer as first child, two materials.
    static T Check<T>(BuildPlacementObject marker) where T : BaseAreaCheck
    {
        // Each check sits under the marker, with its own renderer and a child named Box at index
        // 0, which the asserts read through GetChild(0).
        T check = Wiring.Make<T>(typeof(T).Name, marker.transform);
        check.gameObject.AddComponent<MeshRenderer>();
        Wiring.Make<MeshRenderer>("Box", check.transform);
        return Wiring.Set(Wiring.Set(check, "okMaterial", ok), "failMaterial", fail);
    }

    [Fact]
    public void MarkerChecksEachTileEveryFrame()
    {
        Scene("fswl~.f");
        // Spikes on the last tile of "fswl~.f", the floor at x 6; 2.5 seconds let it land before
        // the marker moves.
        Trap<TimedSpikes>(TrapType.TimedSpikes, 6, game.gameObject);
        Run(2.5f);
        bool localPlay = Config.User.Server.LocalPlay;
        // The previous value is restored in finally, so other tests never see LocalPlay left on.
        Config.User.Server.LocalPlay = true;
        try
        {
            var marker = Wiring.Make<BuildPlacementObject>("Marker");
            marker.PlayerColour = Color.red;
            var trapTile = Check<TrapTileAreaCheck>(marker);
            // Positions 1 and 4 are set, which by the Scene lookup string are floor and water.
            trapTile.tiles = "0100100".Select(c => c == '1').ToList();
            // One flag per trap type index, 13 in all, with only TimedSpikes set.
            trapTile.traps = Enumerable.Range(0, 13).Select(i => i == (int)TrapType.TimedSpikes).ToList();
            var checks = new BaseAreaCheck[] { Check<EmptyAreaCheck>(marker), Check<FloorAreaCheck>(marker),
                Check<FloorAreaCheckPlusLava>(marker), Check<WallAreaCheck>(marker), Wiring.Set(Check<WallAreaCheck>(marker), "inverted", true),
                Wiring.Set(Check<TileTypeCheck>(marker), "validTiles", new[] { LevelGeneration.Tile.Lava }), trapTile };
            // Per check, over: floor, start, wall, lava, water, void, spikes on a floor.
            string[] expected = { "TFFTTTT", "TFFFFFF", "TFFTTFF", "FFTFFFF", "TFFTTTT", "FFFTFFF", "TFFFTFT" };
            for (int x = 0; x < 7; x++)
            {
                // Moves one tile at a time, with a Step so the checks re-evaluate at each
                // position.
                marker.transform.position = new Vector3(x, 0.5f, 0f);
                Step();
                for (int i = 0; i < checks.Length; i++)
                {
                    Assert.True((expected[i][x] == 'T' ? ok : fail) == checks[i].GetComponent<MeshRenderer>().material, checks[i].name + " at " + x);
                    // Each box shows the marker's red at 0.4 alpha, whether or not its check
                    // passed.
                    Assert.Equal(new Color(1f, 0f, 0f, 0.4f), checks[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color);
                }
                // Each column has at least one 'F' in expected, so the marker is never valid.
                Assert.False(marker.IsValidPosition());
            }

            var temporary = Wiring.Make<BuildPlacementObject>("Temporary");
            temporary.SetTemporary();
            var floorCheck = Check<FloorAreaCheck>(temporary);
            temporary.transform.position = new Vector3(0f, 0.5f, 0f);
            Step();
            // The temporary marker over floor at x 0 is valid, and all its renderers are hidden.
            Assert.True(temporary.IsValidPosition());
            Assert.All(floorCheck.GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));
        }
        finally
        {
            Config.User.Server.LocalPlay = localPlay;
        }
    }

    [Fact]
    public void PlacedTrapsCountShowOwnerAndReplaceOlderOnes()
    {
        Scene("ffff");
        var owner = Player(3);
        // The stats array is shared across tests, so the count is compared against the value taken
        // before placing.
        int[] placed = statistics.Statistics.GameStats.Traps.TrapsPlaced;
        int before = placed[(int)TrapType.Pit];
        var pit = Trap<PitTrap>(TrapType.Pit, 0, owner);
        var hammer = Trap<HammerTrap>(TrapType.Hammer, 1, owner);
        var path = Trap<BouncePath>(TrapType.BouncePath, 2, owner);
        Run(1.5f);
        Assert.Equal(before + 1, placed[(int)TrapType.Pit]);
        Assert.Equal(1, owner.GetComponent<PlayerScore>().placedTraps[TrapType.Pit]);
        Assert.True(pit.GetComponentInChildren<MeshRenderer>().enabled);
        // The pit is tinted with the accessory colour picked by the owner's body colour.
        Assert.Equal(CustomisationOptions.Values.GetAccessoryColour(owner.GetComponent<CharacterCustomise>().BodyColor), Shown(pit));

        // A pit ignores the angle; a hammer doesn't; a bounce path is never replaced by distance.
        var newPit = Trap<PitTrap>(TrapType.Pit, 0, owner, 90f);
        Trap<HammerTrap>(TrapType.Hammer, 1, owner, 90f);
        Trap<BouncePath>(TrapType.BouncePath, 2, owner);
        Run(1f);
        // Only the old pit is deactivated; the hammer and the path at their same spots stay.
        Assert.False(pit.gameObject.activeSelf);
        Assert.True(hammer.gameObject.activeSelf && path.gameObject.activeSelf);

        newPit.RemoveTrap();
        Run(0.3f);
        Assert.False(newPit.gameObject.activeSelf);
        TrapRemovalManager.Instance.RemoveAllTraps();
        Step();
        // Unity's == null holds for destroyed objects, so removal destroyed both pits but left the
        // hammer.
        Assert.True(pit == null && newPit == null && hammer != null);

        // A level's trap: its marker spawns it snapped, owned by the world, dropping in from below.
        var marker = new GameObject("Trap Speed instantiator") { tag = Tags.TrapInstantiators };
        marker.transform.position = new Vector3(3.4f, 3f, -0.3f);
        var spawner = marker.AddComponent<TrapInstantiator>();
        (spawner.InstantSpawn, spawner.type) = (false, TrapType.Speed);
        Run(0.3f);
        var speed = Object.FindObjectOfType<SpeedTrap>();
        Assert.True(speed.Owner == game.photonView && speed.transform.position.y < -1f);
        Run(2.2f);
        // From x 3.4 and z -0.3 the trap ends snapped at (3, 0, 0).
        Assert.Equal(new Vector3(3f, 0f, 0f), speed.transform.position);
        Object.Destroy(marker);
        Step();
        // Destroying the marker takes its spawned trap with it.
        Assert.True(speed == null);
    }

    [Fact]
    public void EachOwnersTrapShowsItsOwnColourAndThePrefabKeepsItsOwn()
    {
        Scene("ff");
        GameObject ann = Player(0), bob = Player(1);
        // Ann keeps body value 0, bob gets 2, matching the expected colour indices.
        bob.GetComponent<CharacterCustomise>().CmdRequestBodyValueChange(2);
        var traps = new[] { Trap<SpeedTrap>(TrapType.Speed, 0, ann), Trap<SpeedTrap>(TrapType.Speed, 1, bob) };
        Run(1.5f);
        Assert.Equal(new[] { 0, 2 }.Select(CustomisationOptions.Values.GetAccessoryColour), traps.Select(Shown));
        // The prefab's shared material stays white, so tinting never reaches the asset.
        Assert.Equal(Color.white, Prefabs.Get(TrapType.Speed).GetComponentInChildren<MeshRenderer>().sharedMaterial.color);
    }

    [Fact]
    public void StreamCarriesStateToAnotherCopy()
    {
        Scene("fffff");
        var owner = Player(4);
        var bomb = Trap<BombTrap>(TrapType.Bomb, 0, owner);
        // Owned by the controller, so a matching colour below can only have arrived through the
        // stream.
        var copy = Trap<BombTrap>(TrapType.Bomb, 2, game.gameObject);
        var path = Trap<BouncePath>(TrapType.BouncePath, 1, owner);
        var pathCopy = Trap<BouncePath>(TrapType.BouncePath, 3, game.gameObject);
        path.startPosition = new Vector3(1f, 0.5f, 0f);
        path.endPosition = new Vector3(1f, 0.5f, 4f);
        Run(2.5f);
        bomb.Trigger();
        path.OnTrapGameStart();
        Assert.False(bomb.CanTrigger());

        object[] sent = Write(bomb);
        copy.OnPhotonSerializeView(new PhotonStream(false, sent), default);
        // Reading and then writing the copy gives back identical values, so no state is lost in
        // the round trip.
        Assert.Equal(sent, Write(copy));
        Assert.False(copy.CanTrigger());
        Assert.Equal(Shown(bomb), Shown(copy));
        copy.OnResetTrap();
        // Resetting re-arms the copy after the triggered state it received.
        Assert.True(copy.CanTrigger());

        sent = Write(path);
        pathCopy.OnPhotonSerializeView(new PhotonStream(false, sent), default);
        Assert.Equal(sent, Write(pathCopy));
        // The copy, spawned at x 3, moves to the sender's start position.
        Assert.Equal(path.startPosition, pathCopy.transform.position);
    }
}
