using System;
using System.IO;
using UnityEngine;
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
    }
}
