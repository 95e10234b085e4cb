using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

// The game runs on one static engine: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One start of the game as a user would run it: the server stand-in on a free loopback port,
    /// the start program pointed at it through Urls.URL_BASE, a fresh data folder.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public readonly StubServer Server = new StubServer { Log = TextWriter.Null };
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameRun(bool tutorialUser = false, bool serverUp = true)
        {
            string prefix = StubServer.FreeLoopbackPrefix();
            if (serverUp) {
                if (tutorialUser) Server.Start(prefix, StubServer.TutorialDataDir, StubServer.DefaultDataDir);
                else Server.Start(prefix, StubServer.DefaultDataDir);
            }
            Host.Program.Server = prefix;
            Host.Program.DataPath = DataPath;
        }

        /// <summary>Boots from the first scene and taps through the title screen.</summary>
        public GameRun Start(string scene = null, params string[] taps)
        {
            Host.Program.Boot(scene);
            foreach (string tap in taps) Assert.True(Host.Program.Tap(tap), "no object to tap: " + tap);
            return this;
        }

        public bool Tap(string name) { return Host.Program.Tap(name); }

        public string Screen { get { return Host.Program.ScreenText(); } }

        /// <summary>The API paths the game called, in order.</summary>
        public List<string> Paths { get { return Server.Requests.Select(r => r.Key).ToList(); } }

        /// <summary>Runs the action with the console captured; returns what was printed.</summary>
        public static string Printed(Action action)
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try { action(); } finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>The json_data of the last request to path.</summary>
        public string Body(string path) { return Server.Requests.Last(r => r.Key == path).Value; }

        public void Dispose()
        {
            EngineHost.Reset();
            // The game's scene storage is static: it would outlive the engine into the next run.
            Utility.SceneStorageManager.GetInstance().Clear();
            Server.Stop();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
