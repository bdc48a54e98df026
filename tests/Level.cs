using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using EvilSealMF.Configuration;
using EvilSealMF.Example;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvilSealMF.Tests
{
    /// <summary>
    /// The example's level, loaded once in a new game folder for the whole run (SealAssets.Load appends).
    /// Each test starts with no seals, every player alive in the ship, the settings at their defaults,
    /// the ship landed, a fixed seed, and what the game prints going to Output.
    /// </summary>
    public abstract class Level
    {
        protected static readonly string Folder = Path.Combine(Path.GetTempPath(), "EvilSealMF.Tests." + Guid.NewGuid().ToString("N"));
        protected static string LoadLog;
        private static readonly Lazy<Game> game = new Lazy<Game>(() =>
        {
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Game loaded = new Game();
            loaded.Land();
            LoadLog = log.ToString();
            return loaded;
        });

        protected static Game Game => game.Value;
        internal static PluginConfig Cfg => Plugin.BoundConfig;
        protected static PlayerControllerB Player0 => Game.Players[0];
        protected readonly StringWriter Output = new StringWriter();

        protected Level()
        {
            Game level = Game;
            foreach (PropertyInfo setting in typeof(PluginConfig).GetProperties())
            {
                ConfigEntryBase entry = (ConfigEntryBase)setting.GetValue(Cfg);
                entry.BoxedValue = entry.DefaultValue;
            }
            foreach (Game.SealRecord seal in level.Seals.Where(s => s.AI != null)) Object.Destroy(seal.AI.gameObject);
            for (int i = 0; i < level.Players.Length; i++)
            {
                PlayerControllerB player = level.Players[i];
                if (player.deadBody != null) Object.Destroy(player.deadBody.gameObject);
                player.deadBody = null;
                player.health = 100;
                player.isPlayerDead = false;
                level.Move(player, i * 1.5f - 2f, 0f);
            }
            level.Round.inShipPhase = false;
            level.Round.shipIsLeaving = false;
            level.Run(Game.FrameTime);
            UnityEngine.Random.InitState(1234);
            Console.SetOut(Output);
        }

        protected static EvilSealAI Spawn(float x, float z) => Game.Spawn(true, new Vector3(x, 0f, z));

        // Runs frames until the condition holds, at most for the given game time.
        protected static bool RunUntil(Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds; t += Game.FrameTime)
            {
                Game.Run(Game.FrameTime);
                if (done()) return true;
            }
            return false;
        }

        protected static string LastSound(string output) => output.Split('\n').Last(line => line.StartsWith("[sound]"));
    }
}
