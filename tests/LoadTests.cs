/*
 * Checks the plugin's startup: how madness percentages map to stages, what enemy registrations and
 * assets the load leaves behind, the config file written on first run and re-read after an edit,
 * and the rejection of a malformed model. The tests read state inherited from Level, such as the
 * registration lists, SealAssets, the config Folder and LoadLog, instead of loading again. The
 * exceptions are a fresh PluginConfig built over the edited file and LoadModel called directly.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using EvilSealMF.Configuration;
using LethalLib.Modules;
using UnityEngine;
using Xunit;

namespace EvilSealMF.Tests
{
    public class LoadTests : Level
    {
        [Fact]
        public void StageOf_bands_madness_into_four_stages()
        {
            // Each band includes its lower edge, so 24.99 stays stage 1 while 25 is stage 2, and
            // 100 is still stage 4. StageOf therefore takes madness on a 0–100 scale, not a 0–1
            // fraction.
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3, 4, 4 },
                new[] { 0f, 24.99f, 25f, 49.99f, 50f, 74.99f, 75f, 100f }.Select(EvilSealAI.StageOf));
        }

        [Fact]
        public void Load_registers_indoor_and_outdoor_seals_sharing_one_bestiary_entry()
        {
            Enemies.SpawnableEnemy indoor = Enemies.spawnableEnemies.Single(e => e.enemy.name == "EvilSealMF");
            Enemies.SpawnableEnemy outdoor = Enemies.spawnableEnemies.Single(e => e.enemy.name == "EvilSealMFOutside");
            // The tuple compares spawn type, rarity and the outside flag in one assertion;
            // rarities 30 and 20 are the default spawn weights written to the config.
            Assert.Equal((Enemies.SpawnType.Default, 30, false), (indoor.spawnType, indoor.rarity, indoor.enemy.isOutsideEnemy));
            Assert.Equal((Enemies.SpawnType.Outside, 20, true), (outdoor.spawnType, outdoor.rarity, outdoor.enemy.isOutsideEnemy));
            // Both registrations must hold the same terminal node object, and that node must sit
            // at its own creatureFileID in Terminal.enemyFiles, so both types share one bestiary
            // entry.
            Assert.Same(indoor.terminalNode, outdoor.terminalNode);
            Assert.Same(indoor.terminalNode, Terminal.enemyFiles[indoor.terminalNode.creatureFileID]);

            Assert.Equal(12, SealAssets.Parts.Count);
            // The 12 parsed parts must each become a mesh renderer on the prefab, and inactive
            // ones are counted too.
            Assert.Equal(12, outdoor.enemy.enemyPrefab.GetComponentsInChildren<MeshRenderer>(includeInactive: true).Length);
            Assert.Equal(2, SealAssets.SkinTexture.width);
            Assert.Equal(31, SealAssets.Clips.Count);
            Assert.Equal(0.5f, SealAssets.Clip("evil").length);
            Assert.Contains("Evil Seal MF 1.0.1 loaded. Indoor weight 30, outdoor weight 20.", LoadLog);
        }

        [Fact]
        public void First_load_writes_every_setting_and_an_edited_value_is_read_back()
        {
            string path = Path.Combine(Folder, "BepInEx", "config", "EvilSealMF.cfg");
            string text = File.ReadAllText(path);
            foreach (string line in new[] { "MaxSeals = 3", "IndoorSpawnWeight = 30", "OutdoorSpawnWeight = 20", "SoundVolume = 1",
                "ShowSpeechText = true", "StartingMadness = 0", "MadnessSpeed = 1", "EventFrequency = 1", "MoveSpeed = 4",
                "ChaseSpeed = 7", "AttackDamage = 30", "Health = 5" })
                Assert.Contains(line, text);
            Assert.Contains("## How many seals, indoor and outdoor together, can exist at once.", text);

            // The edited file is read by a new ConfigFile, so 7 proves values come from disk,
            // while the untouched MaxSeals keeps the 3 written on first load.
            File.WriteAllText(path, text.Replace("OutdoorSpawnWeight = 20", "OutdoorSpawnWeight = 7"));
            PluginConfig again = new PluginConfig(new ConfigFile(path));
            Assert.Equal(7, again.OutdoorSpawnWeight.Value);
            Assert.Equal(3, again.MaxSeals.Value);
        }

        [Fact]
        public void A_model_without_the_SEAL1_header_is_rejected()
        {
            // LoadModel is private and static, so it is found by reflection and invoked with a
            // null target.
            MethodInfo loadModel = typeof(SealAssets).GetMethod("LoadModel", BindingFlags.NonPublic | BindingFlags.Static);
            TargetInvocationException error = Assert.Throws<TargetInvocationException>(
                () => loadModel.Invoke(null, new object[] { Encoding.ASCII.GetBytes("SEAL2\0\0\0\0") }));
            // Invoke wraps whatever the method throws, so the InvalidDataException is checked as
            // the inner exception.
            Assert.IsType<InvalidDataException>(error.InnerException);
            // The part count is still 12, so a rejected model leaves the parts that were already
            // loaded untouched.
            Assert.Equal(12, SealAssets.Parts.Count);
        }
    }
}
