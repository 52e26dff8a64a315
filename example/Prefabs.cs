using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static com.lordelix.TIAD.TrapDefines;

namespace com.lordelix.TIAD.Example
{
    /// <summary>
    /// The trap prefabs as their prefab files hold them, registered under TrapDefines' prefab names.
    /// </summary>
    public static class Prefabs
    {
        static readonly Dictionary<TrapType, System.Func<GameObject>> builders = new Dictionary<TrapType, System.Func<GameObject>>
        {
            { TrapType.Coin, () => Root<CoinTrap>(TrapType.Coin).gameObject },
            { TrapType.Bomb, Bomb },
            { TrapType.Mine, Mine },
            { TrapType.Hammer, Hammer },
            { TrapType.Pit, () => Pit<PitTrap>(TrapType.Pit).gameObject },
            { TrapType.Lava, Lava },
            { TrapType.TimedPit, TimedPit },
            { TrapType.TimedSpikes, TimedSpikes },
            { TrapType.SecretPlatform, SecretPlatform },
            { TrapType.Shield, () => Pad<ShieldTrap>(TrapType.Shield) },
            { TrapType.Speed, () => Pad<SpeedTrap>(TrapType.Speed) },
            { TrapType.Slow, Slow },
            { TrapType.BouncePath, BouncePath },
        };

        /// <summary>
        /// Every trap is registered by its prefab name.
        /// </summary>
        public static void RegisterAll()
        {
            foreach (TrapType type in builders.Keys)
            {
                Get(type);
            }
        }

        /// <summary>
        /// The registered prefab of that type, built and registered on first use.
        /// </summary>
        public static GameObject Get(TrapType type)
        {
            string name = GetTrapData(type).PrefabName;
            GameObject prefab = Resources.Load<GameObject>(name);
            if (prefab == null)
            {
                prefab = builders[type]();
                Resources.Register(name, prefab);
            }
            return prefab;
        }

        // The root: tagged Trap with a PhotonView, a box on the trap layer and one colour-swapped model.
        static T Root<T>(TrapType type, bool trigger = true, string layer = Layers.Trap) where T : BaseTrap
        {
            TrapData data = GetTrapData(type);
            var go = new GameObject(data.PrefabName) { tag = Tags.Trap, layer = LayerMask.NameToLayer(layer) };
            go.AddComponent<PhotonView>();
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = trigger;
            box.size = new Vector3(0.9f, 1f, 0.9f);
            box.center = new Vector3(0f, 0.5f, 0f);
            T trap = go.AddComponent<T>();
            Wiring.Set(trap, "trapData", data);
            Wiring.Set(trap, "colourSwapMeshRenderers", new[] { Model(go.transform, "Model") });
            return trap;
        }

        static Transform Child(Transform parent, string name, Vector3 localPosition = default, bool active = true)
        {
            var t = Wiring.Make<Transform>(name, parent, active);
            t.localPosition = localPosition;
            return t;
        }

        static MeshRenderer Model(Transform parent, string name, int materials = 1)
        {
            var mr = Child(parent, name).gameObject.AddComponent<MeshRenderer>();
            var list = new Material[materials];
            for (int i = 0; i < materials; i++)
            {
                list[i] = new Material { name = name + " " + i };
            }
            mr.materials = list;
            return mr;
        }

        static AudioSource Sound(Component owner, string name)
        {
            var source = owner.gameObject.AddComponent<AudioSource>();
            source.clip = new AudioClip { name = name, length = 0.5f };
            return source;
        }

        static ParticleSystem Particles(Transform parent, string name, bool active = true)
        {
            var ps = Child(parent, name, default, active).gameObject.AddComponent<ParticleSystem>();
            ps.playOnAwake = false;
            return ps;
        }

        static BoxCollider Box(Transform t, bool trigger, Vector3 size, Vector3 center = default)
        {
            var box = t.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = trigger;
            box.size = size;
            box.center = center;
            return box;
        }

        static GameObject Bomb()
        {
            var trap = Root<BombTrap>(TrapType.Bomb, false);
            Transform t = trap.transform;
            t.gameObject.AddComponent<BombArea>();
            var canvas = Child(t, "Canvas", new Vector3(0f, 0.6f, 0f));
            canvas.gameObject.AddComponent<Canvas>();
            var image1 = Child(canvas, "Light1").gameObject.AddComponent<Image>();
            var image2 = Child(canvas, "Light2").gameObject.AddComponent<Image>();
            image1.color = Color.red;
            Wiring.Set(trap, "bombModel", Model(t, "BombModel").transform, "canvasObject", canvas.gameObject,
                "bombTextTimer", Child(canvas, "Timer").gameObject.AddComponent<Text>(),
                "flashImage1", image1, "flashImage2", image2, "tickSound", Sound(trap, "Tick"), "clearTrapIgnoreAngle", true);
            return trap.gameObject;
        }

        static GameObject Mine()
        {
            var trap = Root<MineTrap>(TrapType.Mine);
            trap.gameObject.AddComponent<BombArea>();
            var model = Model(trap.transform, "MineModel").transform;
            model.localScale = Vector3.zero;
            model.gameObject.SetActive(false);
            Wiring.Set(trap, "bombModel", model, "triggerSound", Sound(trap, "Click"), "clearTrapIgnoreAngle", true);
            return trap.gameObject;
        }

        static GameObject Hammer()
        {
            var trap = Root<HammerTrap>(TrapType.Hammer, false);
            Transform t = trap.transform;
            // The rotator lies at -90 on x, so its local up points along the swing (-z at yaw 0) and its
            // local z points up. The head stands upright over the hammer until the Fling clip swings it.
            var rotator = Child(t, "Rotator");
            rotator.localRotation = Quaternion.Euler(-90, 0, 0);
            var head = Child(rotator, "Head", new Vector3(0f, 0f, 1f));
            Box(head, true, new Vector3(0.6f, 0.6f, 0.6f));
            head.gameObject.AddComponent<KillTouch>();
            // A little below the head's landing spot, so the check ray dips into a wall beside the hammer's tile.
            var wallCheck = Child(rotator, "WallCheck", new Vector3(0f, 1f, -0.25f));
            var hits = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                Vector3 dir = Quaternion.Euler(0, 90 * i, 0) * Vector3.forward;
                hits[i] = Child(t, "Hit" + i, new Vector3(dir.x, 0.1f, dir.z));
            }
            var dust = Particles(t, "FloorHit", false);
            var animator = trap.gameObject.AddComponent<Animator>();
            animator.clips["Fling"] = Fling();
            Wiring.Set(trap, "rotator", rotator, "animator", animator,
                "hitSound", Sound(trap, "Hit"), "wooshSound", Sound(trap, "Woosh"), "rotateSpeed", 0.25f,
                "floorHitTemplate", dust, "hitLocations", hits, "hitTransform", head, "wallCheckTransform", wallCheck,
                "hammerColourSwapMeshRenderers", new[] { Model(rotator, "HammerModel", 2) });
            return trap.gameObject;
        }

        // The head swings down onto the tile in front (the woosh as it starts, the ground hit as it lands),
        // kills there for a moment and rises again.
        static AnimationClip Fling()
        {
            var clip = new AnimationClip();
            clip.SetCurve("Rotator/Head", typeof(Transform), "localPosition.y", Curve(0f, 1f));
            clip.SetCurve("Rotator/Head", typeof(Transform), "localPosition.z", Curve(1f, 0f));
            clip.SetCurve("Rotator/Head", typeof(KillTouch), "Active", new AnimationCurve(new Keyframe(0.29f, 0f), new Keyframe(0.3f, 1f),
                new Keyframe(0.4f, 1f), new Keyframe(0.41f, 0f)));
            clip.AddEvent(new AnimationEvent { time = 0.1f, functionName = "PlayWooshSound" });
            clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "AnimateGroundHit" });
            return clip;
        }

        // Raised until 0.1 s, down at 0.3 s, held there until 0.45 s, raised again at 0.8 s.
        static AnimationCurve Curve(float raised, float down) =>
            new AnimationCurve(new Keyframe(0.1f, raised), new Keyframe(0.3f, down), new Keyframe(0.45f, down), new Keyframe(0.8f, raised));

        // A pit: the trigger on the root, a solid floor in the tile's place resting at local y -0.4 that sinks
        // and shrinks away, and the kill zone below it.
        static T Pit<T>(TrapType type) where T : PitTrap
        {
            var trap = Root<T>(type);
            var floor = Child(trap.transform, "Floor", new Vector3(0f, -0.4f, 0f));
            Model(floor, "FloorModel");
            Wiring.Set(trap, "floorTransform", floor, "trapCollider", Box(floor, false, Vector3.one, new Vector3(0f, 0.4f, 0f)),
                "disappearSound", Sound(trap, "Disappear"), "clearTrapIgnoreAngle", true);
            KillZone(trap.transform);
            return trap;
        }

        // What falls through the trap's floor dies by the trap.
        static void KillZone(Transform trap)
        {
            Transform zone = Child(trap, "KillZone", new Vector3(0f, -1f, 0f));
            Box(zone, true, new Vector3(0.9f, 1f, 0.9f));
            Wiring.Set(zone.gameObject.AddComponent<KillTouch>(), "active", true);
        }

        static GameObject Lava()
        {
            var trap = Pit<LavaTrap>(TrapType.Lava);
            var particles = Particles(trap.transform, "LavaParticles", false);
            var emission = particles.emission;
            emission.enabled = false;
            Wiring.Set(trap, "particles", particles, "lavaPitObject", Child(trap.transform, "LavaPit", default, false).gameObject);
            return trap.gameObject;
        }

        static GameObject TimedPit()
        {
            var trap = Root<TimedPitTrap>(TrapType.TimedPit);
            Transform t = trap.transform;
            var left = Child(t, "LeftDoor", new Vector3(-0.25f, 0f, 0f));
            var right = Child(t, "RightDoor", new Vector3(0.25f, 0f, 0f));
            left.localRotation = Quaternion.Euler(270f, 0f, 0f);
            right.localRotation = Quaternion.Euler(270f, 180f, 0f);
            var blocked = Child(t, "BlockedArea");
            Box(blocked, true, new Vector3(0.9f, 1f, 0.9f), new Vector3(0f, 0.5f, 0f));
            Wiring.Set(trap, "floorCollider", Box(Child(t, "DoorFloor"), false, Vector3.one),
                "leftDoorTransform", left, "rightDoorTransform", right,
                "blockedTriggerArea", blocked.gameObject.AddComponent<TriggerArea>(),
                "openSound", Sound(trap, "Open"), "closeSound", Sound(trap, "Close"), "clearTrapIgnoreAngle", true,
                "doorColourSwapMeshRenderers", new[] { Model(left, "LeftModel", 2), Model(right, "RightModel", 2) });
            KillZone(t);
            return trap.gameObject;
        }

        static GameObject TimedSpikes()
        {
            var trap = Root<TimedSpikes>(TrapType.TimedSpikes, true, Layers.WallTrap);
            var spikes = Child(trap.transform, "Spikes");
            var scale = new Vector3(1f, 0.005f, 1f);
            spikes.localScale = scale;
            Model(spikes, "SpikesModel");
            // The kill zone keeps its size; KillTouch only kills while the spikes are up.
            var zone = Child(trap.transform, "KillZone");
            Box(zone, true, new Vector3(0.9f, 1f, 0.9f), new Vector3(0f, 0.5f, 0f));
            Wiring.Set(trap, "spikeTransform", spikes, "startingScale", scale, "killTouch", zone.gameObject.AddComponent<KillTouch>(),
                "openSound", Sound(trap, "Open"), "closeSound", Sound(trap, "Close"), "isWallTrap", true);
            return trap.gameObject;
        }

        static GameObject SecretPlatform()
        {
            var trap = Root<SecretPlatformTrap>(TrapType.SecretPlatform);
            var floor = Child(trap.transform, "Platform");
            floor.localScale = new Vector3(1f, 0.2f, 1f);
            Model(floor, "PlatformModel");
            // As tall as a tile once scaled to the platform's 0.2.
            Wiring.Set(trap, "floorTransform", floor, "trapCollider", Box(floor, false, new Vector3(1f, 5f, 1f)),
                "appearSound", Sound(trap, "Appear"), "disappearSound", Sound(trap, "Disappear"),
                "timesToTrigger", -1, "clearTrapIgnoreAngle", true);
            return trap.gameObject;
        }

        static GameObject Pad<T>(TrapType type) where T : BaseFloorTrap
        {
            var trap = Root<T>(type);
            Wiring.Set(trap, "particles", new[] { Particles(trap.transform, "Sparkles") }, "clearTrapIgnoreAngle", true);
            // Floor traps take their tile's place, so they hold a floor of their own.
            Box(Child(trap.transform, "Floor"), false, Vector3.one);
            return trap.gameObject;
        }

        static GameObject Slow()
        {
            var trap = Root<SlowTrap>(TrapType.Slow);
            Wiring.Set(trap, "gooLayer", Child(trap.transform, "Goo", default, false), "foliageTransform", Child(trap.transform, "Foliage"),
                "clearTrapIgnoreAngle", true);
            Box(Child(trap.transform, "Floor"), false, Vector3.one);
            return trap.gameObject;
        }

        // A moving platform: solid, bomb-proof, kept off liquid tiles' removal and off distance replacement.
        static GameObject BouncePath()
        {
            var trap = Root<BouncePath>(TrapType.BouncePath, false);
            // A slab whose top is level with the tiles' tops.
            var box = trap.GetComponent<BoxCollider>();
            box.center = new Vector3(0f, -0.1f, 0f);
            box.size = new Vector3(0.9f, 0.2f, 0.9f);
            Wiring.Set(trap, "time", 2f, "dontClearLava", true, "replacedByDistanceCheck", false);
            return trap.gameObject;
        }
    }
}
