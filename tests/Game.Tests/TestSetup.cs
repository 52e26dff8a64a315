using System;
using System.IO;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The engine stand-in, Photon and the game's singletons are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.lordelix.TIAD.Tests
{
    /// <summary>
    /// Base of every test: a fresh engine, offline Photon and an empty user folder.
    /// </summary>
    public abstract class EngineTest
    {
        protected EngineTest()
        {
            Engine.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tiad-tests", Guid.NewGuid().ToString("N"));
            PhotonNetwork.offlineMode = true;
        }

        // A UI scene's canvas with its event system: made inactive, so what is built under it is wired
        // before it wakes, as a scene file loads.
        protected static Transform Root()
        {
            Transform root = Example.Wiring.Make<Transform>("Canvas", null, false);
            Example.Wiring.Make<EventSystem>("EventSystem", root);
            return root;
        }

        // A control pressed for one frame and let go, times over.
        protected static void Press(InputDevice pad, InputControlType control, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                pad.Press(control);
                Engine.Step();
                pad.Release(control);
                Engine.Step();
            }
        }

        protected static void Near(float expected, float actual) => Assert.Equal(expected, actual, 3);
    }
}
