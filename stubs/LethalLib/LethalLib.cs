// Stand-in for LethalLib (LethalLib.dll), doing its real work here: network prefabs are templates the game
// copies, and a registered enemy is recorded with its weight, levels and spawn type for the game's spawner,
// its bestiary entry entered once.
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        // Inactive, so the template itself never runs; the spawner activates its copies.
        public static GameObject CreateNetworkPrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.AddComponent<NetworkObject>();
            prefab.SetActive(false);
            return prefab;
        }
    }

    public static class Levels
    {
        [Flags]
        public enum LevelTypes { None = 0, All = -1 }
    }

    public static class Enemies
    {
        public enum SpawnType { Default, Daytime, Outside }

        public class SpawnableEnemy
        {
            public EnemyType enemy;
            public int rarity;
            public Levels.LevelTypes spawnLevels;
            public SpawnType spawnType;
            public TerminalNode terminalNode;
        }

        public static readonly List<SpawnableEnemy> spawnableEnemies = new List<SpawnableEnemy>();

        public static void RegisterEnemy(EnemyType enemy, int rarity, Levels.LevelTypes levelFlags, SpawnType spawnType,
            TerminalNode infoNode = null, TerminalKeyword infoKeyword = null)
        {
            spawnableEnemies.Add(new SpawnableEnemy
            {
                enemy = enemy, rarity = rarity, spawnLevels = levelFlags, spawnType = spawnType, terminalNode = infoNode
            });
            if (infoNode != null && !Terminal.enemyFiles.Contains(infoNode))
            {
                infoNode.creatureFileID = Terminal.enemyFiles.Count;
                Terminal.enemyFiles.Add(infoNode);
            }
        }
    }
}
