/*
 * Tests the scripts that animate the menu background: hopping and respawning dummies, the flipper,
 * kill surfaces and wall spikes, the bounce path, trees, foliage, looping tiles, water splashes,
 * the build marker particle and the floor material library. Each test builds its objects from
 * plain GameObjects, fills their private fields through Wiring.Set, and then moves the clock with
 * Engine.Step or Engine.Run before checking positions, renderers and effect state. The helpers set
 * the layout the scripts rely on, such as the tracked camera rig, the standing height of a dummy
 * and the order of its renderer children. Because the checks are timed, the amount of time run
 * between assertions is part of what each test expects.
 */
using System.Collections.Generic;
using System.Linq;
using com.lordelix.TIAD.Example;
using UnityEngine;
using Xunit;

namespace com.lordelix.TIAD.Tests;

public class BackgroundTests : EngineTest
{
    /// <summary>
    /// Counts PlayEffect calls, so a test can tell how many splashes were played on the splash
    /// prefab's instance.
    /// </summary>
    private class EffectLog : MonoBehaviour, IEffectEventHandler { public int Played; public void PlayEffect() => Played++; }

    /// <summary>
    /// Keeps the last liquid object the hat was told it hit; it stays null until a handler call
    /// arrives.
    /// </summary>
    private class HatLog : MonoBehaviour, IHatEventsHandler { public GameObject Liquid; public void OnHitLiquid(GameObject l) => Liquid = l; }

    private static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

    /// <summary>
    /// The camera rig that every dummy tracks; respawn positions in the hop test are measured
    /// against where it is placed.
    /// </summary>
    private static Transform Rig(float x) => Place(new GameObject("Camera Rig"), V(x, 0, 0));

    /// <summary>
    /// Resets the scale to one unless a scale is given, and returns the transform so calls can be
    /// chained.
    /// </summary>
    private static Transform Place(GameObject go, Vector3 at, Vector3? scale = null)
    {
        go.transform.position = at;
        go.transform.localScale = scale ?? Vector3.one;
        return go.transform;
    }

    // A kinematic character, limb or hat with its box.
    private static Rigidbody Body(string tag, Vector3 at)
    {
        // The tag doubles as the object name; passing "Untagged" gives a body that the tag checks
        // in these tests ignore.
        var go = new GameObject(tag) { tag = tag };
        Place(go, at).gameObject.AddComponent<BoxCollider>();
        // Kinematic so that physics leaves it in place; the flipper and kill tests read
        // isKinematic turning false as the sign that a dummy was flung or killed.
        go.AddComponent<Rigidbody>().isKinematic = true;
        return go.GetComponent<Rigidbody>();
    }

    // A menu dummy standing at x, z as the scene holds it, with hat, body, legs and skin renderers.
    private static FakePlayerMovement Dummy(float x, float z, Transform rig, float respawnDelay = 15f, bool visible = true)
    {
        // A y of 0.875 is the standing height the hop test expects a dummy to come back to after
        // each hop.
        var go = Body(Tags.Player, V(x, 0.875f, z)).gameObject;
        // The hop test expects localScale.y to return to this 0.2 after the squash in mid-hop.
        go.transform.localScale = V(0.5f, 0.2f, 0.5f);
        // Gravity is off, so the only movement comes from FakePlayerMovement.
        go.GetComponent<Rigidbody>().useGravity = false;
        var dummy = go.AddComponent<FakePlayerMovement>();
        // One MeshRenderer child per group, in this order. Child 0 is therefore the hat, and the
        // reroll test reads GetComponentsInChildren<Renderer> as 0 hat, 1 body, 2 legs and 3 skin.
        foreach (var part in new[] { "hatRenderers", "bodyRenders", "legRenderers", "skinRenderers" })
        {
            var r = Wiring.Make<MeshRenderer>(part, go.transform);
            // With visible false the renderers start disabled; the flipper and kill tests expect
            // such a dummy to be neither flung nor killed.
            r.enabled = visible;
            Wiring.Set(dummy, part, new Renderer[] { r });
        }
        // The hat mesh filter sits on the hat renderer's child, so the reroll test can read the
        // chosen hat mesh from r[0].
        Wiring.Set(dummy, "hatMesh", go.transform.GetChild(0).gameObject.AddComponent<MeshFilter>());
        Wiring.Set(dummy, "trackedCameraRig", rig);
        // Wiring.Set hands back its target, so the dummy is returned with its delay already set.
        return Wiring.Set(dummy, "respawnDelay", respawnDelay);
    }

    /// <summary>
    /// A component of type T on a new object named after the type, placed and scaled, with a
    /// BoxCollider that is either a trigger or solid.
    /// </summary>
    private static T Box<T>(Vector3 at, Vector3 scale, bool trigger) where T : Component
    {
        var c = Wiring.Make<T>(typeof(T).Name);
        Place(c.gameObject, at, scale).gameObject.AddComponent<BoxCollider>().isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// Kill surfaces are solid boxes, not triggers; decapitate decides whether a kill also takes
    /// the head off (see the HeadAttached check).
    /// </summary>
    private static FakeMenuKillTouch KillSurface(Vector3 at, Vector3 scale, bool decapitate) =>
        Wiring.Set(Box<FakeMenuKillTouch>(at, scale, false), "decapitate", decapitate);

    /// <summary>
    /// The Animator records the triggers it is given. The flip target at (6, 3, 0) sits above the
    /// spikes that the flipper test places at x = 6.
    /// </summary>
    private static FakeFlipper Flipper()
    {
        var flipper = Wiring.Make<FakeFlipper>("Flipper");
        Wiring.Set(flipper, "animator", flipper.gameObject.AddComponent<Animator>());
        return Wiring.Set(flipper, "flipTarget", Place(new GameObject("Flip Target"), V(6, 3, 0)));
    }

    /// <summary>
    /// Compares within 0.01 units, so small frame-step drift does not fail the positional checks.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{expected} != {actual}");

    private static PlayerFX Fx(Component c) => c.GetComponent<PlayerFX>();

    private static bool Kinematic(Component c) => c.GetComponent<Rigidbody>().isKinematic;

    [Fact]
    public void DummiesHopIntoTheFlipperWhichFlingsSeenOnesOntoTheSpikesOncePerRefireDelay()
    {
        // Each enters the trigger area 0.65 s after the one before it.
        var rig = Rig(40);
        // The dummies start at x = 0, -1, -2 and -3 in one row; the third is hidden.
        var dummies = new[] { Dummy(0, 0, rig), Dummy(-1, 0, rig), Dummy(-2, 0, rig, visible: false), Dummy(-3, 0, rig) };
        var flipper = Flipper();
        // A one-unit trigger box centred at x = 2, so a dummy is inside it once it has hopped onto
        // x = 2.
        Wiring.Set(Box<FakeTriggerArea>(V(2, 0.875f, 0), Vector3.one, true), "flipper", flipper);
        KillSurface(V(6, 0, 0), V(3, 1, 1), true);

        Engine.Run(3.7f);

        Assert.Equal(new[] { "Launch", "Launch" }, flipper.GetComponent<Animator>().triggersSet);
        // Trace: the dummies reach x = 2 at 1.3, 1.95, 2.6 and 3.25 s. The first is flung. The
        // second comes within the refire delay and stays kinematic. The third is hidden and stays
        // kinematic. The fourth comes after the delay and is flung, which makes two Launch
        // triggers.
        Assert.Equal(new[] { false, true, true, false }, dummies.Select(Kinematic));
    }

    [Fact]
    public void DummiesRerollTheirLookFromTheTablesWithADetailMaterialOnlyForDetailHats()
    {
        // 30 from x = -15 the first respawn is at once; later ones come every three frames.
        var dummy = Dummy(-45, 0, Rig(40), 0.05f);
        var o = CustomisationOptions.Values;
        var accessories = Enumerable.Range(0, o.GetAccessoryColourCount()).Select(o.GetAccessoryColour).ToList();
        var skins = Enumerable.Range(0, o.GetSkinColourCount()).Select(o.GetSkinColour).ToList();
        var hats = Enumerable.Range(0, HatDefines.GetDefines().GetHatCount()).Select(HatDefines.GetDefines().GetHat);
        var r = dummy.GetComponentsInChildren<Renderer>();
        var seen = new HashSet<(bool, Color)>();

        // Over 120 frames the test checks, every frame, that the current look is a consistent draw
        // from the tables.
        for (int frame = 0; frame < 120; frame++)
        {
            Engine.Step();
            // Single throws unless exactly one defined hat uses the shown mesh, so the hat must
            // come from the defines and each hat mesh must be distinct.
            var hat = hats.Single(h => h.hatMesh == r[0].GetComponent<MeshFilter>().mesh);
            // A detail hat carries two materials, the second for its detail colour; any other hat
            // carries one.
            Assert.Equal(hat.hasDetailTexture ? 2 : 1, r[0].materials.Length);
            // All hat materials, plus the body and leg materials, must use accessory colours; only
            // the skin renderer uses the skin table.
            Assert.All(r[0].materials.Append(r[1].material).Append(r[2].material), m => Assert.Contains(m.color, accessories));
            Assert.Contains(r[3].material.color, skins);
            seen.Add((hat.hasDetailTexture, r[1].material.color));
        }

        // Across the run there must be hats both with and without detail, and more than two
        // distinct body colours, which shows the look is rerolled rather than fixed.
        Assert.Equal(2, seen.Select(s => s.Item1).Distinct().Count());
        Assert.True(seen.Select(s => s.Item2).Distinct().Count() > 2);
    }

    [Fact]
    public void DummiesHopAUnitEveryPointSixFiveSecondsAndRespawnBehindTheRigAfterTheirDelay()
    {
        var rig = Rig(40.5f);
        var near = Dummy(0, 0, rig, 2f).transform;
        var far = Dummy(-15, 3, rig, 2f).transform;

        // At 0.5 s the near dummy is in mid-hop: it has moved between 0.01 and 0.5 along x, it is
        // raised above 0.9, and it is squashed below its 0.2 height.
        Engine.Run(0.5f);
        Assert.InRange(near.position.x, 0.01f, 0.5f);
        Assert.True(near.position.y > 0.9f && near.localScale.y < 0.2f);
        // At 0.75 s it has landed one unit on, at x = 1, with its scale back to 0.2.
        Engine.Run(0.25f);
        Near(V(1, 0.875f, 0), near.position);
        Assert.Equal(0.2f, near.localScale.y, 3);

        // 15 from x = -15 halves the first delay; at -15 it is the whole delay.
        Engine.Run(0.27f);
        // At 1.02 s the near dummy has respawned at x = 25, behind the rig at 40.5. The far dummy
        // has made one hop, from -15 to -14.
        Near(V(25, 0.875f, 0), near.position);
        Near(V(-14, 0.875f, 3), far.position);
        Engine.Run(1f);
        // At 2.02 s the near dummy has hopped twice from 25, and the far dummy has used its full 2
        // s delay and respawned at 25, keeping its z of 3.
        Near(V(27, 0.875f, 0), near.position);
        Near(V(25, 0.875f, 3), far.position);
    }

    [Fact]
    public void KillSurfacesKillOnlyVisibleDummiesAndDecapitateWhereSet()
    {
        var rig = Rig(40);
        var dummies = new[] { Dummy(0, 0, rig), Dummy(0, 3, rig), Dummy(0, 6, rig, visible: false) };
        foreach (var z in new[] { 0, 3, 6 })
        {
            // Each dummy stands inside its own kill box. Only the box at z = 3 does not
            // decapitate.
            KillSurface(V(0, 0.875f, z), Vector3.one, z != 3);
        }

        Engine.Run(0.1f);

        // The two visible dummies are killed, bleed and stop being kinematic; the hidden one at z
        // = 6 is left alone.
        Assert.Equal(new[] { true, true, false }, dummies.Select(d => Fx(d).Killed && Fx(d).Bleeding && !Kinematic(d)));
        // The head stays on only for the dummy at z = 3 (no decapitation) and for the hidden
        // dummy, which was never killed.
        Assert.Equal(new[] { false, true, true }, dummies.Select(d => Fx(d).HeadAttached));
    }

    [Fact]
    public void WallSpikesPopOutOnTheirCycleAndKillOnlyWhileOut()
    {
        var rig = Rig(40);
        var spikes = Wiring.Make<FakeWallSpikes>("Wall Spikes");
        var kill = KillSurface(V(5, 0.7f, 0), V(1, 0.005f, 1), false);
        // A 0.005 y scale makes the collider 0.01 tall at y = 0.7, below a dummy's box, which
        // spans 0.775 to 0.975. At the 0.15 scale of the popped-out spikes it spans 0.55 to 0.85
        // and reaches the dummy.
        kill.GetComponent<BoxCollider>().size = V(20, 2, 1);
        Wiring.Set(spikes, "spikeTransform", kill.transform);
        Wiring.Set(spikes, "killTouch", kill);
        var early = Dummy(0, 0, rig);

        // The dummy is still alive at 1.9 s. By 2.3 s the spikes are out at scale 0.15 and have
        // killed it.
        Engine.Run(1.9f);
        Assert.False(Fx(early).Killed);
        Engine.Run(0.4f);
        Assert.Equal(0.15f, kill.transform.localScale.y, 3);
        Assert.True(Fx(early).Killed);

        Engine.Run(1f);
        var late = Dummy(1, 0, rig);
        // Low enough to touch the retracted spikes.
        var low = Dummy(3, 0, rig);
        // Lowered to y = 0.7, this dummy's box (0.6 to 0.8) overlaps even the retracted spikes, so
        // it surviving shows that kills happen only while the spikes are out.
        low.transform.position = V(3, 0.7f, 0);
        Engine.Run(0.6f);
        Assert.Equal(0.005f, kill.transform.localScale.y, 3);
        Assert.False(Fx(late).Killed || Fx(low).Killed);
        // By 4.3 s the spikes are out again and kill the dummy that arrived while they were in.
        Engine.Run(0.4f);
        Assert.True(Fx(late).Killed);
    }

    [Fact]
    public void BouncePathLoopsBetweenItsPointsAndTreesSwayFromARandomTurn()
    {
        var path = Wiring.Make<FakeBouncePath>("Bouncer");
        Wiring.Set(path, "startTransform", Place(new GameObject("Start"), V(0, 1, 0)));
        Wiring.Set(path, "endTransform", Place(new GameObject("End"), V(4, 1, 0)));
        Wiring.Set(path, "time", 1f);
        var trees = new[] { Wiring.Make<TreeEffect>("Tree"), Wiring.Make<TreeEffect>("Tree") };
        Engine.Step();
        var rest = trees.Select(t => t.transform.rotation).ToArray();
        // Two trees made in the same frame must start more than a degree apart, showing that each
        // picks its own random turn.
        Assert.True(Quaternion.Angle(rest[0], rest[1]) > 1f);

        var xs = new List<float>();
        // Positions are rounded to one decimal. After these waits the bouncer is expected at the
        // end point, then back at the start, then at the end again: one leg per second of its
        // time.
        foreach (var wait in new[] { 59 / 60f, 1f, 1f })
        {
            Engine.Run(wait);
            xs.Add((float)System.Math.Round(path.transform.localPosition.x, 1));
        }

        Assert.Equal(new[] { 4f, 0f, 4f }, xs);
        // Each tree's swing away from its rest rotation stays between 0.2 and 4.3 degrees.
        Assert.All(trees.Zip(rest), t => Assert.InRange(Quaternion.Angle(t.Second, t.First.transform.rotation), 0.2f, 4.3f));
    }

    // A foliage patch at x = 10 with two plants whose boxes stand for their full detail.
    private static FoliageController Foliage()
    {
        var patch = new GameObject("Foliage");
        Place(patch, V(10, 0, 0));
        // Two plants, 0.6 apart and centred on the patch. Each has its own mesh, renderer, trigger
        // box and FoliageEffect, which gives the controller two meshes to combine.
        foreach (var x in new[] { -0.3f, 0.3f })
        {
            var plant = Wiring.Make<MeshFilter>("Plant", patch.transform);
            plant.mesh = new Mesh();
            plant.transform.localPosition = V(x, 0.5f, 0);
            plant.gameObject.AddComponent<MeshRenderer>();
            plant.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            plant.gameObject.AddComponent<FoliageEffect>();
        }
        // The controller is added only after its plants exist.
        return patch.AddComponent<FoliageController>();
    }

    /// <summary>
    /// The first direct child with the given name; First throws if there is none.
    /// </summary>
    private static Transform Child(Component parent, string name) => parent.transform.Cast<Transform>().First(t => t.name == name);

    private static bool Detailed(FoliageController foliage)
    {
        // Exactly one of the detailed plants and the combined "Optimised" mesh may be active; the
        // assert fails the test if both or neither are.
        bool shown = Child(foliage, "Plant").gameObject.activeSelf;
        Assert.NotEqual(shown, Child(foliage, "Optimised").gameObject.activeSelf);
        return shown;
    }

    private static SplashTrigger Water(Vector3 at)
    {
        var splash = new GameObject("Splash").AddComponent<ParticleSystem>();
        splash.gameObject.AddComponent<EffectLog>();
        // The splash is registered as a resource and also wired as the prefab, so either lookup
        // finds the one carrying EffectLog.
        Resources.Register("Effects/Splash", splash);
        return Wiring.Set(Box<SplashTrigger>(at, V(2, 1, 2), true), "splashParticlePrefab", splash);
    }

    [Fact]
    public void PlantsSwayAsACharacterEntersTheFoliageThenSettle()
    {
        var foliage = Foliage();
        // The player's body is inside the patch from the start.
        Body(Tags.Player, V(10, 0.875f, 0));

        // The first step switches to the detailed plants. By the next step the plants have been
        // knocked more than a degree off upright, and within 0.3 s they settle back to exactly
        // upright.
        Engine.Step();
        Assert.True(Detailed(foliage));
        Engine.Step();
        var plants = foliage.GetComponentsInChildren<FoliageEffect>();
        Assert.All(plants, p => Assert.True(Quaternion.Angle(Quaternion.identity, p.transform.localRotation) > 1f));
        Engine.Run(0.3f);
        Assert.All(plants, p => Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, p.transform.localRotation)));
    }

    [Fact]
    public void FoliageIsOneMeshUntilHalfASecondAfterTheLastCharacterLeaves()
    {
        var foliage = Foliage();
        Engine.Step();
        var combined = Child(foliage, "Optimised");
        // The combined mesh holds both plants, shares their material and sits at the patch
        // position.
        Assert.Equal(2, combined.GetComponent<MeshFilter>().mesh.combinedCount);
        Assert.Same(foliage.GetComponentInChildren<MeshRenderer>(true).sharedMaterial, combined.GetComponent<MeshRenderer>().sharedMaterial);
        Near(V(10, 0, 0), combined.position);

        // An untagged body inside the patch does not bring in the detailed plants.
        Body("Untagged", V(10, 0.875f, 0));
        Engine.Step();
        Assert.False(Detailed(foliage));
        var first = Body(Tags.Player, V(10, 0.875f, 0));
        var second = Body(Tags.NPC, V(10, 0.875f, 0.5f));
        Engine.Step();
        // Trace: after the first character leaves, the plants stay detailed at 0.6 s because the
        // NPC is still inside. After the NPC leaves they stay detailed at 0.4 s and switch back to
        // the combined mesh by 0.6 s.
        first.position = V(20, 0, 0);
        Engine.Run(0.6f);
        Assert.True(Detailed(foliage));
        second.position = V(20, 0, 2);
        Engine.Run(0.4f);
        Assert.True(Detailed(foliage));
        Engine.Run(0.2f);
        Assert.False(Detailed(foliage));
    }

    [Fact]
    public void TilesJumpAPeriodEitherWayAndRerollWhetherTheirObjectShows()
    {
        var rig = Rig(0);
        var tiles = new[] { 0.5f, 0f, 1f }.Select(chance =>
        {
            var tile = Wiring.Make<TileResetLoop>("Tile");
            var prop = Wiring.Make<MeshRenderer>("Prop", tile.transform).gameObject;
            // A prop starts active only when its chance is above zero, so the third tile (chance
            // 1) begins shown.
            prop.SetActive(chance > 0f);
            Wiring.Set(Wiring.Set(tile, "controlledObject", prop), "chanceToAppear", chance);
            return Wiring.Set(tile, "trackedTransform", rig);
        }).ToArray();
        var shown = new List<bool[]>();

        for (int i = 0; i < 20; i++)
        {
            // The rig swings across x = 10 every frame. The test expects every tile to jump to x =
            // 20 when the rig is at 10.5 and back to 0 when it is at 9.5.
            rig.position = V(i % 2 == 0 ? 10.5f : 9.5f, 0, 0);
            Engine.Step();
            Assert.All(tiles, t => Assert.Equal(i % 2 == 0 ? 20f : 0f, t.transform.position.x));
            shown.Add(tiles.Select(t => t.transform.GetChild(0).gameObject.activeSelf).ToArray());
        }

        // Half the time for the first; never for the second; the third keeps its scene state.
        Assert.Equal(2, shown.Select(s => s[0]).Distinct().Count());
        Assert.All(shown, s => Assert.False(s[1] || !s[2]));
    }

    [Fact]
    public void WaterSplashesForLimbsAndTellsHatsWhichLiquidTheyHit()
    {
        var water = Water(V(0, 0, 0));
        // The hat starts inside the 2 by 2 water box, and the untagged body beside it is ignored.
        // The limb starts outside the box at x = 5.
        var hat = Body("Hat", V(0.5f, 0, 0)).gameObject.AddComponent<HatLog>();
        Body("Untagged", V(-0.5f, 0, 0));
        var limb = Body("Limb", V(5, 0, 0));
        Engine.Step();
        var effect = water.GetComponentInChildren<EffectLog>();
        // The hat is told the water object it hit, but a hat plays no splash.
        Assert.Same(water.gameObject, hat.Liquid);
        Assert.Equal(0, effect.Played);

        // Moving the limb into the water plays one splash, at the limb's position.
        limb.position = V(0.5f, 0.2f, 0.5f);
        Engine.Step();
        Assert.Equal(1, effect.Played);
        Near(limb.position, effect.transform.position);
    }

    [Fact]
    public void BuildMarkerParticleStartsAboveItInPhaseWithTime()
    {
        var prefab = new GameObject("Build Particle").AddComponent<ParticleSystem>();
        prefab.startLifetime = 2f;
        Resources.Register("Effects/Build Particle", prefab);
        // The clock is run to 7.3 s so the phase check below covers more than one 2 s lifetime.
        Engine.Run(7.3f);
        var marker = Place(new GameObject("Marker"), V(3, 0, 4)).gameObject.AddComponent<BuildPlacementParticle>();

        Engine.Step();

        var particle = marker.GetComponentInChildren<ParticleSystem>();
        // The particle is created under the marker, 0.55 above it.
        Near(V(3, 0.55f, 4), particle.transform.position);
        // The particle's time is Time.time modulo its 2 s lifetime, so markers placed at different
        // times animate in step.
        Assert.Equal(Time.time % 2f, particle.time, 3);
        Assert.True(particle.isPlaying && !particle.playOnAwake);
    }

    [Fact]
    public void FloorMaterialLibraryMapsIdsAndMaterialsAndKnowsGrass()
    {
        Material grass = new Material(), stone = new Material(), lava = new Material();
        var library = ScriptableObject.CreateInstance<FloorMaterialLibrary>();
        // Stone appears twice, at index 0 and at index 2, so the reverse lookup must return the
        // first index.
        Wiring.Set(library, "materials", new[] { stone, grass, stone });
        Wiring.Set(library, "grassMaterials", new List<Material> { grass });
        // The library keeps the first one it loads for the whole process: this is the only test
        // that registers one.
        Resources.Register("Environment/FloorMaterials", library);

        Assert.Same(grass, FloorMaterialLibrary.GetMaterialForID(1));
        // An id of -1 gives null, and a material not in the list gives -1.
        Assert.Null(FloorMaterialLibrary.GetMaterialForID(-1));
        Assert.Equal(0, FloorMaterialLibrary.GetIDForMaterial(stone));
        Assert.Equal(-1, FloorMaterialLibrary.GetIDForMaterial(lava));
        Assert.True(FloorMaterialLibrary.IsGrassMaterial(grass) && !FloorMaterialLibrary.IsGrassMaterial(stone));
    }
}
