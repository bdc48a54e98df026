// The game's part of the example: a small level (the ship at the origin, outside nodes around it, the
// facility's nodes some way off, four players, a camera, the ship's speaker and the HUD), the plug-in loaded
// as BepInEx's chain loader does, the round, the spawner, and the commands through which a user plays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

namespace EvilSealMF.Example
{
    /// <summary>
    /// Holds the level built in the constructor and plays the game's side of each command. Execute
    /// parses one line, calls Spawn, Run, Leave, Move, Press or Hit, and then calls Observe.
    /// Observe compares every seal and player with what it printed last, so the console shows only
    /// changes. Spawn refuses until Land clears inShipPhase.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// One simulated frame is 0.05 s, so Run turns a wait into whole frames: "wait 1" runs 20
        /// frames and "wait 2.5" runs 50.
        /// </summary>
        public const float FrameTime = 0.05f;
        // Everything from here on in x is inside the facility.
        public const float FacilityX = 150f;

        /// <summary>
        /// Printed for an unknown command, and also when a missing argument or an unreadable number
        /// makes Execute's try block throw.
        /// </summary>
        public const string Help = "Commands: spawn inside|outside [x z], wait SECONDS, leave, status, scan, move PLAYER x z, " +
            "pet PLAYER, talk PLAYER, hit PLAYER [force], stun SECONDS, kill PLAYER, quit";

        public readonly StartOfRound Round;
        /// <summary>
        /// Exactly four players, indexed by the number typed in commands; "move 4 0 0" indexes past
        /// the array, and Execute answers that with Help.
        /// </summary>
        public readonly PlayerControllerB[] Players = new PlayerControllerB[4];
        public readonly List<SealRecord> Seals = new List<SealRecord>();
        /// <summary>
        /// The health and death flag that Observe last reported for each player. The constructor
        /// seeds them, so the first look prints nothing for healthy players.
        /// </summary>
        private readonly (int health, bool dead)[] playersSeen = new (int, bool)[4];

        /// <summary>
        /// Observe's memory of one spawned seal, kept after the seal is destroyed so its despawn
        /// can be reported.
        /// </summary>
        public class SealRecord
        {
            /// <summary>
            /// Counts from 1 in spawn order and matches the "Seal N" object name given in Spawn.
            /// </summary>
            public int Number;
            public EvilSealAI AI;
            /// <summary>
            /// Act, start time and variant as last printed. The seal's first act is printed unless
            /// it is exactly Roam starting at -1 with variant 0.
            /// </summary>
            internal (SealAct, float, int) act = (SealAct.Roam, -1f, 0);
            internal int stage;
            internal string said = "";
            /// <summary>
            /// Set the first time AI compares equal to null, which is how a destroyed Unity object
            /// reads, so "despawned" prints once and the record is then skipped.
            /// </summary>
            internal bool gone;
        }

        public Game()
        {
            // The four managers share one object. Their Awake methods set the static Instance
            // fields that Spawn and the plug-in read, such as RoundManager.Instance.
            GameObject systems = new GameObject("Systems");
            Round = systems.AddComponent<StartOfRound>();
            RoundManager rounds = systems.AddComponent<RoundManager>();
            HUDManager hud = systems.AddComponent<HUDManager>();
            GameNetworkManager network = systems.AddComponent<GameNetworkManager>();

            GameObject ship = new GameObject("HangarShip");
            BoxCollider shipBounds = ship.AddComponent<BoxCollider>();
            shipBounds.isTrigger = true;
            shipBounds.center = new Vector3(0f, 2f, 0f);
            // The ship's trigger spans x -6 to 6, y 0 to 4 and z -4 to 4 around the origin; Move
            // tests players against it.
            shipBounds.size = new Vector3(12f, 4f, 8f);
            Round.shipBounds = shipBounds;
            GameObject speaker = new GameObject("ShipSpeaker");
            speaker.transform.SetParent(ship.transform, false);
            Round.speakerAudioSource = speaker.AddComponent<AudioSource>();
            Round.speakerAudioSource.outputAudioMixerGroup = new AudioMixerGroup { name = "SFX" };

            // Creates a tagged empty object at ground height (y 0) for the AI node lists.
            GameObject Node(string tag, float x, float z)
            {
                GameObject node = new GameObject(tag) { tag = tag };
                node.transform.position = new Vector3(x, 0f, z);
                return node;
            }
            List<GameObject> outside = new List<GameObject>();
            // Builds 16 outside nodes on two rings of radius 25 and 40, with the outer ring turned
            // by 0.4 rad. For i = 0 that gives (25, 0, 0) and about (36.8, 0, 15.6); every x stays
            // under FacilityX.
            for (int i = 0; i < 8; i++)
            {
                float angle = i * Mathf.PI / 4f;
                outside.Add(Node("OutsideAINode", 25f * (float)Math.Cos(angle), 25f * Mathf.Sin(angle)));
                outside.Add(Node("OutsideAINode", 40f * (float)Math.Cos(angle + 0.4f), 40f * Mathf.Sin(angle + 0.4f)));
            }
            List<GameObject> inside = new List<GameObject>();
            // Builds a 5 by 5 grid of inside nodes at x 200 to 260 and z -30 to 30 in 15 m steps,
            // giving 25 nodes. All lie beyond FacilityX, so a player moved among them counts as
            // inside.
            for (float x = 0f; x <= 60f; x += 15f)
                for (float z = -30f; z <= 30f; z += 15f)
                    inside.Add(Node("AINode", 200f + x, z));
            rounds.outsideAINodes = outside.ToArray();
            rounds.insideAINodes = inside.ToArray();

            for (int i = 0; i < Players.Length; i++)
            {
                GameObject body = new GameObject("Player " + i) { tag = "Player" };
                BoxCollider box = body.AddComponent<BoxCollider>();
                box.center = new Vector3(0f, 0.9f, 0f);
                box.size = new Vector3(0.8f, 1.8f, 0.8f);
                Players[i] = body.AddComponent<PlayerControllerB>();
                Players[i].playerClientId = (ulong)i;
                Players[i].isPlayerControlled = true;
                // Players start at x = 1.5 i - 2, that is -2, -0.5, 1 and 2.5 on z 0. All of these
                // are within the ship's bounds, so every player begins in the ship room.
                Move(Players[i], i * 1.5f - 2f, 0f);
                playersSeen[i] = (Players[i].health, false);
            }
            Round.allPlayerScripts = Players;
            // Player 0 is the local player. The EnemyAI stub's
            // MeetsStandardPlayerCollisionConditions accepts only this player, so only player 0's
            // touches reach a seal.
            network.localPlayerController = Players[0];
            GameObject camera = new GameObject("Camera");
            // The camera rides player 0 at eye height (1.6 m) and becomes the round's active
            // camera.
            camera.transform.SetParent(Players[0].transform, false);
            camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            Round.activeCamera = camera.AddComponent<Camera>();

            // A single control-tip line whose font is an empty font asset.
            TextMeshProUGUI tip = new GameObject("ControlTip").AddComponent<TextMeshProUGUI>();
            tip.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            hud.controlTipLines = new[] { tip };

            // BepInEx's chain loader: a manager object given the plug-in's component, whose Awake runs.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>
        /// Starts the round. inShipPhase starts out true, so every spawn is refused until this
        /// runs, and again after Leave.
        /// </summary>
        public void Land()
        {
            Round.inShipPhase = false;
            Console.WriteLine("The ship has landed.");
        }

        public void Execute(string line)
        {
            // Words are split on spaces with empties dropped, so extra spaces between arguments
            // are harmless.
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            try
            {
                switch (w[0])
                {
                    // Any second word other than "outside" spawns inside. A point is used only
                    // when both x and z are given, so "spawn inside 5" ignores the 5.
                    case "spawn": Spawn(w[1] == "outside", w.Length >= 4 ? new Vector3(Number(w[2]), 0f, Number(w[3])) : (Vector3?)null); break;
                    case "wait": Run(Number(w[1])); break;
                    case "leave": Leave(); break;
                    case "status": Status(); break;
                    case "scan": Scan(); break;
                    case "move": Move(Player(w[1]), Number(w[2]), Number(w[3])); break;
                    case "pet": Press(Player(w[1]), seal => seal.petTrigger); break;
                    case "talk": Press(Player(w[1]), seal => seal.talkTrigger); break;
                    // The force defaults to 1 and is parsed with the current culture, unlike the
                    // coordinates.
                    case "hit": Hit(Player(w[1]), w.Length > 2 ? int.Parse(w[2]) : 1); break;
                    // Sets every live seal's stun timer, which EnemyAI.Update counts down by each
                    // frame's delta time.
                    case "stun": foreach (SealRecord seal in Live()) seal.AI.stunNormalizedTimer = Number(w[1]); break;
                    // Deals damage equal to the player's current health, which brings it to 0 and
                    // kills them where they stand. An already dead player is left as is by
                    // DamagePlayer.
                    case "kill": Player(w[1]).DamagePlayer(Player(w[1]).health, true, true, CauseOfDeath.Unknown); break;
                    default: Console.WriteLine(Help); break;
                }
            }
            catch (Exception error) when (error is FormatException || error is IndexOutOfRangeException)
            {
                Console.WriteLine(Help);
            }
            // Runs after every command, even a rejected one, so direct effects such as a kill or a
            // hit are printed at once.
            Observe();
        }

        /// <summary>
        /// Parses with the invariant culture, so "2.5" reads the same whatever the machine's
        /// locale.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private PlayerControllerB Player(string text) => Players[int.Parse(text)];

        /// <summary>
        /// Seals whose object still exists. The Unity null check drops destroyed ones.
        /// </summary>
        private IEnumerable<SealRecord> Live() => Seals.Where(s => s.AI != null);

        /// <summary>
        /// The game's spawner: a copy of the type's prefab at one of its nodes, or at the given point,
        /// unless the type's MaxCount is reached, its weight is 0 or no round is on.
        /// </summary>
        public EvilSealAI Spawn(bool outside, Vector3? at = null)
        {
            // Picks the first registered spawnable whose side matches the request. First throws if
            // no entry matches.
            Enemies.SpawnableEnemy entry = Enemies.spawnableEnemies.First(e => (e.spawnType == Enemies.SpawnType.Outside) == outside);
            EnemyType type = entry.enemy;
            // Counts every enemy object of that type in the scene, whoever spawned it. With
            // MaxCount 3 and three alive, the fourth "spawn" is refused.
            int count = Object.FindObjectsOfType<EnemyAI>().Count(e => e.enemyType == type);
            string kind = outside ? "outside" : "inside";
            if (Round.inShipPhase || entry.rarity <= 0 || count >= type.MaxCount)
            {
                Console.WriteLine($"spawn {kind} refused: {count} of {type.MaxCount} {type.name} alive, weight {entry.rarity}" +
                    (Round.inShipPhase ? ", no round on" : ""));
                return null;
            }
            GameObject[] nodes = outside ? RoundManager.Instance.outsideAINodes : RoundManager.Instance.insideAINodes;
            // A given point is used as it stands. Otherwise one of the side's nodes is chosen at
            // random, since the integer Random.Range excludes its upper bound.
            Vector3 position = at ?? nodes[UnityEngine.Random.Range(0, nodes.Length)].transform.position;
            GameObject copy = Object.Instantiate(type.enemyPrefab, position, Quaternion.identity);
            copy.name = "Seal " + (Seals.Count + 1);
            copy.SetActive(true);
            copy.GetComponent<NetworkObject>().Spawn();
            // Seals.Count is read before the Add, so the record number equals the N in the object
            // name set above.
            SealRecord record = new SealRecord { Number = Seals.Count + 1, AI = copy.GetComponent<EvilSealAI>() };
            Seals.Add(record);
            Console.WriteLine($"seal {record.Number} spawned {kind} at {position}");
            // Runs one frame so the new seal updates once and Observe prints its first act before
            // Spawn returns.
            Run(FrameTime);
            return record.AI;
        }

        public void Run(float seconds)
        {
            // Frames are seconds / FrameTime rounded, with at least one frame: "wait 0.12" gives
            // 2.4 and so 2 frames, while "wait 0" or a negative wait still runs 1.
            for (int i = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i > 0; i--)
            {
                Engine.Frame(FrameTime);
                // Looking after each frame prints changes in the frame they happen, in order,
                // instead of only the net result of the wait.
                Observe();
            }
        }

        public void Leave()
        {
            // Seals can see the ship leaving for one second (20 frames) before the phase flips
            // back to orbit.
            Round.shipIsLeaving = true;
            Console.WriteLine("The ship takes off.");
            Run(1f);
            Round.shipIsLeaving = false;
            Round.inShipPhase = true;
            Console.WriteLine("The ship is in orbit; the round is over.");
            // Runs one more frame with inShipPhase set, so reactions to the end of the round are
            // printed here.
            Run(FrameTime);
        }

        // Prints what changed since the last look: acts, stages, speech, despawns, damage and deaths.
        private void Observe()
        {
            foreach (SealRecord seal in Seals.Where(s => !s.gone))
            {
                EvilSealAI ai = seal.AI;
                if (ai == null)
                {
                    seal.gone = true;
                    Console.WriteLine($"seal {seal.Number} despawned");
                    continue;
                }
                // The tuple comparison also notices the same act restarted or changed in variant,
                // because its start time or variant differs.
                if ((ai.Act, ai.ActStart, ai.ActVariant) != seal.act)
                {
                    seal.act = (ai.Act, ai.ActStart, ai.ActVariant);
                    Console.WriteLine($"seal {seal.Number}: {ai.Act} (variant {ai.ActVariant}" +
                        (ai.ActPlayer != null ? $", player {ai.ActPlayer.playerClientId})" : ")"));
                }
                if (ai.Stage != seal.stage)
                {
                    seal.stage = ai.Stage;
                    Console.WriteLine($"seal {seal.Number}: stage {ai.Stage}, madness {ai.Madness01 * 100f:0}");
                }
                // Speech is the text of the seal's first TextMeshPro child. An empty text is
                // stored but not printed, so the same line spoken again after a silence prints
                // again.
                TextMeshPro text = ai.GetComponentInChildren<TextMeshPro>();
                string said = text != null ? text.text : "";
                if (said != seal.said && said != "") Console.WriteLine($"seal {seal.Number} says \"{said}\"");
                seal.said = said;
            }
            for (int i = 0; i < Players.Length; i++)
            {
                PlayerControllerB p = Players[i];
                // Only a drop in health is printed; healing is recorded silently.
                if (p.health < playersSeen[i].health) Console.WriteLine($"player {i} takes {playersSeen[i].health - p.health} damage, health {p.health}");
                // The stored flag makes each death print only once.
                if (p.isPlayerDead && !playersSeen[i].dead) Console.WriteLine($"player {i} dies at {p.transform.position}");
                playersSeen[i] = (p.health, p.isPlayerDead);
            }
        }

        private void Status()
        {
            foreach (SealRecord seal in Live())
            {
                EvilSealAI ai = seal.AI;
                Console.WriteLine($"seal {seal.Number} {(ai.isOutside ? "outside" : "inside")}: {ai.Act}, stage {ai.Stage}, " +
                    $"madness {ai.Madness01 * 100f:0}, HP {ai.enemyHP}, at {ai.transform.position}, " +
                    $"tips \"{ai.petTrigger.hoverTip}\" / \"{ai.talkTrigger.hoverTip}\"");
            }
            // "In the ship" is checked before "inside", so a player flagged as both shows as in
            // the ship.
            foreach (PlayerControllerB p in Players)
                Console.WriteLine($"player {p.playerClientId}: at {p.transform.position} " +
                    $"({(p.isInHangarShipRoom ? "in the ship" : p.isInsideFactory ? "inside" : "outside")}), " +
                    $"health {p.health}, {(p.isPlayerDead ? "dead" : "alive")}");
        }

        // Each seal's scan node, then each bestiary entry that they link once.
        private void Scan()
        {
            List<TerminalNode> linked = new List<TerminalNode>();
            foreach (SealRecord seal in Live())
            {
                ScanNodeProperties node = seal.AI.scanNode;
                int id = node.creatureScanID;
                // A scan ID outside the bestiary list, such as the default -1, shows as "none"
                // rather than failing.
                TerminalNode entry = id >= 0 && id < Terminal.enemyFiles.Count ? Terminal.enemyFiles[id] : null;
                Console.WriteLine($"seal {seal.Number} scan: {node.headerText} / {node.subText}, bestiary file {id}: {entry?.creatureName ?? "none"}");
                // A bestiary entry shared by several seals is collected once, so its text prints
                // once below.
                if (entry != null && !linked.Contains(entry)) linked.Add(entry);
            }
            foreach (TerminalNode entry in linked) Console.WriteLine($"bestiary file {entry.creatureFileID}, {entry.creatureName}:\n{entry.displayText}");
        }

        public void Move(PlayerControllerB player, float x, float z)
        {
            player.transform.position = new Vector3(x, 0f, z);
            // The point tested is 0.5 m above the feet, within the ship's 0 to 4 m height. (5, 0,
            // 3) is in the ship; (7, 0, 0) is not, since the half-width is 6.
            player.isInHangarShipRoom = Round.shipBounds.bounds.Contains(player.transform.position + Vector3.up * 0.5f);
            // Whether a player is inside depends only on x: "move 1 210 0" counts as inside, while
            // "move 1 140 0" is outside.
            player.isInsideFactory = x >= FacilityX;
        }

        /// <summary>
        /// Nearest live seal by straight-line distance, or null when none is alive. OrderBy is
        /// stable, so a tie goes to the earlier spawn.
        /// </summary>
        private SealRecord Nearest(PlayerControllerB player) =>
            Live().OrderBy(s => Vector3.Distance(s.AI.transform.position, player.transform.position)).FirstOrDefault();

        // The player presses the interact key on a trigger of the nearest seal.
        private void Press(PlayerControllerB player, Func<EvilSealAI, InteractTrigger> trigger)
        {
            SealRecord seal = Nearest(player);
            // A trigger that is not interactable only prints its hover tip. Otherwise its event
            // runs with the pressing player as its argument.
            if (seal == null) Console.WriteLine("no seal");
            else if (!trigger(seal.AI).interactable) Console.WriteLine($"seal {seal.Number}: \"{trigger(seal.AI).hoverTip}\" is not interactable");
            else trigger(seal.AI).onInteract.Invoke(player);
        }

        private void Hit(PlayerControllerB player, int force)
        {
            SealRecord seal = Nearest(player);
            // The force and the player go straight to the seal's HitEnemy override, which decides
            // what the hit does.
            if (seal == null) Console.WriteLine("no seal");
            else seal.AI.HitEnemy(force, player, playHitSFX: true);
        }
    }
}
