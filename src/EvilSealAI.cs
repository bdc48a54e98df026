/*
 * Runs a seal creature whose behaviour depends on a server-side madness value from 0 to 100,
 * sorted into four stages. On each AI interval the server raises madness, then either runs the
 * current act's state machine or, while roaming, picks a weighted random act in Decide. Every act
 * change goes through SetAct, which steers the nav agent, applies the act locally and sends it to
 * clients through SetActClientRpc. Clients keep only the synced madness and the act fields that
 * ApplyAct sets, and these drive sounds, hover tips, speech text and contact damage. Pet and talk
 * triggers call server RPCs that either raise madness or, at stage 4, reset it.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

namespace EvilSealMF
{
    public class EvilSealAI : EnemyAI
    {
        public const float ModelScale = 1.5f;

        public const float MasterVolume = 0.5f;

        /// <summary>
        /// Talk reply codes placed above any phrase index. Talk variants carry either one of these
        /// or a phrase index, so phrase indices must stay below 100 for ApplyAct to tell the two
        /// apart.
        /// </summary>
        public const byte TalkSilence = 100;

        public const byte TalkHonk = 101;

        public const byte TalkWeird = 102;

        public InteractTrigger petTrigger;

        public InteractTrigger talkTrigger;

        public ScanNodeProperties scanNode;

        /// <summary>
        /// Integer copy of madness that every peer, the host included, receives through
        /// SyncMadnessClientRpc, clamped to 0..100. Stage and Madness01 read this value, not the
        /// server's float.
        /// </summary>
        private int syncedMadness;

        /// <summary>
        /// Contact damage that the synced madness RPC overwrites with the configured AttackDamage.
        /// Whichever peer handles the collision uses it.
        /// </summary>
        private int syncedDamage = 30;

        /// <summary>
        /// Last stage for which the hover tips were written, so Update rewrites them only when the
        /// stage changes.
        /// </summary>
        private int shownStage = 1;

        /// <summary>
        /// Seconds since this seal last dealt contact damage. OnCollideWithPlayer needs at least 1
        /// second before the next hit.
        /// </summary>
        private float timeSinceHittingLocalPlayer;

        /// <summary>
        /// Time.time after which the evil voice may play again. Zero lets it play on the next
        /// frame.
        /// </summary>
        private float nextEvilVoice;

        private SealSpeech speech;

        /// <summary>
        /// Server-authoritative madness, kept within 0..100 by AddMadness and reset only by
        /// CalmDown.
        /// </summary>
        private float madness;

        /// <summary>
        /// Server time at which the roaming seal next runs Decide.
        /// </summary>
        private float nextDecision;

        /// <summary>
        /// Server time of the next madness spike roll in TickMadness.
        /// </summary>
        private float nextSpike;

        /// <summary>
        /// Shared cooldown for pet and talk. CanInteract sets it 1.2 s ahead on each accepted
        /// interaction.
        /// </summary>
        private float interactReady;

        /// <summary>
        /// Server time at which a chase next pauses for a scream or a stare.
        /// </summary>
        private float chaseBreak;

        /// <summary>
        /// Deadline for reaching a corpse, set 20 s ahead when GoToCorpse starts.
        /// </summary>
        private float actTimeout;

        private DeadBodyInfo corpse;

        /// <summary>
        /// Latches once the round-over despawn has begun, so the AI interval does nothing and the
        /// despawn is not repeated.
        /// </summary>
        private bool despawning;

        /// <summary>
        /// Becomes true the first time a non-ship phase is seen. Despawning then waits for a return
        /// to the ship phase, so a seal that exists during the ship phase is not removed straight
        /// away.
        /// </summary>
        private bool roundSeen;

        /// <summary>
        /// Looping, randomized search that is reused every time the seal goes back to Roam.
        /// </summary>
        private readonly AISearchRoutine roamSearch = new AISearchRoutine();

        /// <summary>
        /// Static list shared by every seal of both types. Start adds to it and OnDestroy removes
        /// from it, and RefreshSpawnCaps counts it.
        /// </summary>
        private static readonly List<EvilSealAI> allSeals = new List<EvilSealAI>();

        /// <summary>
        /// Instance IDs of bodies already sniffed or tasted. FindCorpse skips them, so each body
        /// draws the seal only once.
        /// </summary>
        private readonly HashSet<int> tastedBodies = new HashSet<int>();

        /// <summary>
        /// Server's stage, raised only by AddMadness and set back to 1 only by CalmDown. It drives
        /// decisions and speeds on the host.
        /// </summary>
        private int hostStage = 1;

        /// <summary>
        /// Hover icon borrowed from the first scene trigger that has one. It is cached statically
        /// for every seal.
        /// </summary>
        private static Sprite handIcon;

        /// <summary>
        /// Act state read by other code. Only ApplyAct and KillEnemy write it.
        /// </summary>
        public SealAct Act { get; private set; }

        public float ActStart { get; private set; }

        public float ActDuration { get; private set; }

        public int ActVariant { get; private set; }

        public PlayerControllerB ActPlayer { get; private set; }

        /// <summary>
        /// Synced madness as a fraction, for example 37 gives 0.37.
        /// </summary>
        public float Madness01 => syncedMadness / 100f;

        public int Stage => StageOf(syncedMadness);

        /// <summary>
        /// Each stage starts at its lower bound: 24.9 gives 1, 25 gives 2, 74.99 gives 3, and
        /// anything from 75 up gives 4.
        /// </summary>
        public static int StageOf(float m)
        {
            if (m < 25f)
            {
                return 1;
            }
            if (m < 50f)
            {
                return 2;
            }
            if (m < 75f)
            {
                return 3;
            }
            return 4;
        }

        private static Configuration.PluginConfig Cfg => Plugin.BoundConfig;

        /// <summary>
        /// Recomputes both spawn limits so that indoor and outdoor seals together stay within
        /// MaxSeals. Each type may use whatever the other type leaves free. Example: cap 3 and one
        /// outdoor seal alive gives indoor a MaxCount of 2, and a zero spawn weight forces that
        /// type's MaxCount to 0. A seal whose type is not the outdoor one counts as indoor.
        /// </summary>
        internal static void RefreshSpawnCaps()
        {
            int indoorSeals = 0;
            int outdoorSeals = 0;
            foreach (EvilSealAI seal in allSeals)
            {
                if (seal != null)
                {
                    if (seal.enemyType == Plugin.OutdoorType)
                    {
                        outdoorSeals++;
                    }
                    else
                    {
                        indoorSeals++;
                    }
                }
            }
            int cap = Cfg.MaxSeals.Value;
            bool wantsIndoor = Cfg.IndoorSpawnWeight.Value > 0;
            bool wantsOutdoor = Cfg.OutdoorSpawnWeight.Value > 0;
            Plugin.IndoorType.MaxCount = wantsIndoor ? Mathf.Max(0, cap - outdoorSeals) : 0;
            Plugin.OutdoorType.MaxCount = wantsOutdoor ? Mathf.Max(0, cap - indoorSeals) : 0;
        }

        public override void Start()
        {
            base.Start();
            // Registering before the refresh makes this seal count against the caps.
            allSeals.Add(this);
            RefreshSpawnCaps();
            // Node selection has to happen before SetAct(Roam) starts the search below, because
            // the search runs over allAINodes.
            PickNavigationNodes();
            // Swaps materials on child meshes chosen by object name. Names that MaterialFor does
            // not know, and null materials, leave the renderer as it is.
            foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(includeInactive: true))
            {
                int material = MaterialFor(renderer.gameObject.name);
                if (material >= 0)
                {
                    Material shared = SealAssets.GetMaterial(material);
                    if (shared != null)
                    {
                        renderer.sharedMaterial = shared;
                    }
                }
            }
            // Needs a SealVisual somewhere in the children, including inactive ones. Without one
            // this call throws.
            GetComponentInChildren<SealVisual>(includeInactive: true).Init(this);
            // Routes both creature audio sources through the ship speaker's mixer group when it
            // exists.
            if (StartOfRound.Instance != null && StartOfRound.Instance.speakerAudioSource != null)
            {
                AudioMixerGroup group = StartOfRound.Instance.speakerAudioSource.outputAudioMixerGroup;
                creatureVoice.outputAudioMixerGroup = group;
                creatureSFX.outputAudioMixerGroup = group;
            }
            creatureVoice.volume = MasterVolume * Cfg.SoundVolume.Value;
            creatureSFX.volume = MasterVolume * Cfg.SoundVolume.Value;
            if (Plugin.InfoNode != null)
            {
                scanNode.creatureScanID = Plugin.InfoNode.creatureFileID;
            }
            SetupTrigger(petTrigger, isPet: true);
            SetupTrigger(talkTrigger, isPet: false);
            // The speech bubble exists only when the config enables text. Say does nothing when it
            // is null.
            if (Cfg.ShowSpeechText.Value)
            {
                speech = SealSpeech.TryCreate(transform);
            }
            ActStart = Time.time;
            // Server-only setup. Starting madness is clamped, so a configured 60 begins at stage
            // 3. The first decision comes after 3–6 s and the first spike roll after 30–60 s, and
            // SetAct(Roam) sends the initial act to clients.
            if (IsServer)
            {
                madness = Mathf.Clamp(Cfg.StartingMadness.Value, 0f, 100f);
                hostStage = StageOf(madness);
                SyncMadnessClientRpc((int)madness, Cfg.AttackDamage.Value);
                enemyHP = Cfg.Health.Value;
                nextDecision = Time.time + UnityEngine.Random.Range(3f, 6f);
                nextSpike = Time.time + UnityEngine.Random.Range(30f, 60f);
                roamSearch.loopSearch = true;
                roamSearch.randomized = true;
                roamSearch.searchWidth = 70f;
                SetAct(SealAct.Roam);
            }
        }

        /// <summary>
        /// Maps a child object name to a SealAssets material index, returning -1 for names it does
        /// not know.
        /// </summary>
        private static int MaterialFor(string part)
        {
            switch (part)
            {
                case "Body":
                case "Head":
                case "FlipperL":
                case "FlipperR":
                case "TailFlippers":
                    return SealAssets.MatSkin;
                case "EyeL":
                case "EyeR":
                    return SealAssets.MatEye;
                case "Whiskers":
                case "Highlights":
                    return SealAssets.MatWhite;
                case "Nose":
                    return SealAssets.MatNose;
                case "Mouth":
                    return SealAssets.MatMouth;
                case "Tongue":
                    return SealAssets.MatTongue;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Chooses indoor or outdoor navigation by whichever node set has the node closest to the
        /// seal. If the round manager's lists are missing or empty, it falls back to scene tag
        /// searches. An exact tie counts as indoor. When neither set has any node,
        /// enemyType.isOutsideEnemy decides. allAINodes is left as it was if the chosen set is
        /// empty.
        /// </summary>
        private void PickNavigationNodes()
        {
            GameObject[] inside = RoundManager.Instance != null ? RoundManager.Instance.insideAINodes : null;
            GameObject[] outside = RoundManager.Instance != null ? RoundManager.Instance.outsideAINodes : null;
            if (inside == null || inside.Length == 0)
            {
                inside = GameObject.FindGameObjectsWithTag("AINode");
            }
            if (outside == null || outside.Length == 0)
            {
                outside = GameObject.FindGameObjectsWithTag("OutsideAINode");
            }
            float nearestInside = Nearest(inside);
            float nearestOutside = Nearest(outside);
            bool outdoor = enemyType.isOutsideEnemy;
            if (nearestInside < float.MaxValue || nearestOutside < float.MaxValue)
            {
                outdoor = nearestOutside < nearestInside;
            }
            isOutside = outdoor;
            GameObject[] chosen = outdoor ? outside : inside;
            if (chosen != null && chosen.Length != 0)
            {
                allAINodes = chosen;
            }
        }

        /// <summary>
        /// Returns the smallest squared distance to a non-null node, or float.MaxValue for a null
        /// or empty array. Squared values are enough because they are only compared with each
        /// other.
        /// </summary>
        private float Nearest(GameObject[] nodes)
        {
            float best = float.MaxValue;
            if (nodes == null)
            {
                return best;
            }
            foreach (GameObject node in nodes)
            {
                if (node != null)
                {
                    float distance = (node.transform.position - transform.position).sqrMagnitude;
                    if (distance < best)
                    {
                        best = distance;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Prepares a trigger so that its events can take listeners. Missing event objects are
        /// created, a missing hover icon is filled from the cached hand icon, and one pet or talk
        /// handler is added.
        /// </summary>
        private void SetupTrigger(InteractTrigger t, bool isPet)
        {
            if (handIcon == null)
            {
                foreach (InteractTrigger trigger in UnityEngine.Object.FindObjectsOfType<InteractTrigger>())
                {
                    if (trigger != null && trigger.hoverIcon != null)
                    {
                        handIcon = trigger.hoverIcon;
                        break;
                    }
                }
            }
            if (t.hoverIcon == null && handIcon != null)
            {
                t.hoverIcon = handIcon;
            }
            if (t.onInteract == null)
            {
                t.onInteract = new InteractEvent();
            }
            if (t.onInteractEarly == null)
            {
                t.onInteractEarly = new InteractEvent();
            }
            if (t.onStopInteract == null)
            {
                t.onStopInteract = new InteractEvent();
            }
            if (t.holdingInteractEvent == null)
            {
                t.holdingInteractEvent = new InteractEventFloat();
            }
            if (t.onCancelAnimation == null)
            {
                t.onCancelAnimation = new InteractEvent();
            }
            if (isPet)
            {
                t.onInteract.AddListener(OnLocalPet);
            }
            else
            {
                t.onInteract.AddListener(OnLocalTalk);
            }
        }

        public override void OnDestroy()
        {
            allSeals.Remove(this);
            // Skips the refresh when the plugin's enemy types are not set, because
            // RefreshSpawnCaps writes to them.
            if (Plugin.IndoorType != null)
            {
                RefreshSpawnCaps();
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Runs on every peer. It updates the hover tips, repeats the evil voice during a stage 4
        /// chase, and on the server holds the agent still while stunned.
        /// </summary>
        public override void Update()
        {
            base.Update();
            timeSinceHittingLocalPlayer += Time.deltaTime;
            if (isEnemyDead)
            {
                return;
            }
            int stage = Stage;
            if (stage != shownStage)
            {
                shownStage = stage;
                // At stage 4 the tips change to warnings. Petting then makes the seal scream and
                // talking calms it, as the server RPCs show.
                petTrigger.hoverTip = stage >= 4 ? "DO NOT pet the seal : [LMB]" : "Pet the seal : [LMB]";
                talkTrigger.hoverTip = stage >= 4 ? "Beg for mercy : [LMB]" : "Talk to the MF : [LMB]";
            }
            // Repeats the evil clip through the whole stage 4 chase. PlayEvilVoice spaces the
            // repeats by the clip length plus 1.2 s.
            if (Act == SealAct.Chase && Stage >= 4 && Time.time >= nextEvilVoice)
            {
                PlayEvilVoice();
            }
            if (IsServer && stunNormalizedTimer > 0f)
            {
                // Zeroing the speed every frame stops other speed settings from moving a stunned
                // seal, since DoAIInterval also returns early during stun.
                agent.speed = 0f;
            }
        }

        private void LateUpdate()
        {
            if (IsServer)
            {
                DespawnIfRoundOver();
            }
        }

        /// <summary>
        /// Movement speed scaled by host stage: ×1, ×1.1, ×1.4 or ×1.6. Example: MoveSpeed 4 at
        /// stage 3 gives 5.6.
        /// </summary>
        private float RoamSpeed => Cfg.MoveSpeed.Value * ((hostStage == 1) ? 1f : ((hostStage == 2) ? 1.1f : ((hostStage == 3) ? 1.4f : 1.6f)));

        /// <summary>
        /// Server tick for the AI. Stun and despawn return early, then madness is ticked. The ship
        /// override comes next, and only after that the current act runs.
        /// </summary>
        public override void DoAIInterval()
        {
            base.DoAIInterval();
            if (!IsServer || isEnemyDead || StartOfRound.Instance == null || StartOfRound.Instance.allPlayersDead)
            {
                return;
            }
            if (stunNormalizedTimer > 0f)
            {
                return;
            }
            if (despawning)
            {
                return;
            }
            // Madness is ticked before the act logic because a stage rise inside it switches the
            // act to Transform.
            TickMadness(AIIntervalTime);
            if (isEnemyDead)
            {
                return;
            }
            // Inside the ship the seal keeps roaming at 1.5× speed, and decisions are pushed at
            // least 2 s ahead so it does not stop to perform there.
            if (InsideShip())
            {
                if (Act != SealAct.Roam)
                {
                    BackToRoam();
                }
                agent.speed = RoamSpeed * 1.5f;
                nextDecision = Mathf.Max(nextDecision, Time.time + 2f);
                return;
            }
            float elapsed = Time.time - ActStart;
            bool timedOut = ActDuration > 0f && elapsed >= ActDuration;
            SealAct act = Act;
            if (act == SealAct.Roam)
            {
                agent.speed = RoamSpeed;
                // At stage 4 a roaming seal starts a chase on any tick where a targetable player
                // is within 45 m. Otherwise it waits for its next decision.
                if (hostStage >= 4 && TryStartChase())
                {
                    return;
                }
                if (Time.time >= nextDecision)
                {
                    Decide();
                }
                return;
            }
            switch (act)
            {
                case SealAct.Follow:
                    agent.speed = RoamSpeed * 1.25f;
                    // Follow ends when its time runs out, when the player can no longer be
                    // targeted, or beyond 20 m.
                    if (timedOut || !Targetable(ActPlayer) || Dist(ActPlayer) > 20f)
                    {
                        BackToRoam();
                    }
                    break;
                case SealAct.FakeCharge:
                    agent.speed = Cfg.ChaseSpeed.Value * 1.1f;
                    if (!Targetable(ActPlayer))
                    {
                        BackToRoam();
                    }
                    else if (Dist(ActPlayer) < 3.4f || timedOut)
                    {
                        SetAct(SealAct.FakeSqueak, 1.8f, ActPlayer, 0);
                    }
                    break;
                case SealAct.PrankChase:
                    agent.speed = Cfg.ChaseSpeed.Value * 0.8f;
                    if (!Targetable(ActPlayer))
                    {
                        BackToRoam();
                    }
                    else if (Dist(ActPlayer) < 2.2f || timedOut)
                    {
                        SetAct(SealAct.FakeSqueak, 1.4f, ActPlayer, 1);
                    }
                    break;
                case SealAct.Chase:
                    {
                        agent.speed = Cfg.ChaseSpeed.Value;
                        PlayerControllerB nearest = NearestPlayer(50f);
                        if (nearest == null)
                        {
                            BackToRoam();
                        }
                        else if (nearest != ActPlayer && (!Targetable(ActPlayer) || Dist(nearest) < Dist(ActPlayer) - 2f))
                        {
                            SetAct(SealAct.Chase, 0f, nearest);
                        }
                        else if (!Targetable(ActPlayer))
                        {
                            BackToRoam();
                        }
                        else if (Time.time >= chaseBreak)
                        {
                            chaseBreak = Time.time + UnityEngine.Random.Range(7f, 14f);
                            if (UnityEngine.Random.value < 0.5f)
                            {
                                SetAct(SealAct.Scream, 1.4f, ActPlayer, UnityEngine.Random.Range(0, 2));
                            }
                            else
                            {
                                SetAct(SealAct.StarePlayer, 1.1f, ActPlayer);
                            }
                        }
                        break;
                    }
                case SealAct.GoToCorpse:
                    {
                        agent.speed = RoamSpeed * 1.3f;
                        // Gives up when the body is gone, deactivated, or not reached within the
                        // 20 s deadline.
                        if (corpse == null || corpse.deactivated || Time.time > actTimeout)
                        {
                            corpse = null;
                            BackToRoam();
                        }
                        else if (Vector3.Distance(transform.position, corpse.transform.position) < 2.4f)
                        {
                            SetAct(SealAct.Sniff, 1.8f);
                        }
                        else
                        {
                            SetDestinationToPosition(corpse.transform.position, checkForPath: false);
                        }
                        break;
                    }
                case SealAct.Sniff:
                    if (timedOut)
                    {
                        // After sniffing, the chance to taste is 85% from stage 3 and 35% below
                        // it. Otherwise the body is marked and the seal gains a little madness.
                        if (corpse != null && !corpse.deactivated && UnityEngine.Random.value < ((hostStage >= 3) ? 0.85f : 0.35f))
                        {
                            SetAct(SealAct.Taste, 2.2f);
                        }
                        else
                        {
                            if (corpse != null)
                            {
                                tastedBodies.Add(corpse.GetInstanceID());
                            }
                            corpse = null;
                            AddMadness(3f);
                            BackToRoam();
                        }
                    }
                    break;
                case SealAct.Taste:
                    if (timedOut)
                    {
                        if (corpse != null)
                        {
                            tastedBodies.Add(corpse.GetInstanceID());
                        }
                        corpse = null;
                        AddMadness(12f);
                        // AddMadness may have started Transform or killed the act. Celebrate is
                        // set only when the act is still Taste, so a Transform is not overwritten.
                        if (!isEnemyDead && Act == SealAct.Taste)
                        {
                            SetAct(SealAct.Celebrate, 1.6f);
                        }
                    }
                    break;
                // Timed acts such as stares, tilts, screams, Transform and Celebrate return to
                // Roam when their duration ends. Acts with duration 0 never time out here.
                default:
                    if (timedOut)
                    {
                        BackToRoam();
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a steady 0.18 madness per second of interval, before MadnessSpeed scaling. At speed
        /// 1 with no spikes, one stage of 25 points takes about 139 s. Every 30–60 s there is a 40%
        /// chance of a spike of 4–9 points.
        /// </summary>
        private void TickMadness(float dt)
        {
            float build = 0.18f * dt;
            if (Time.time >= nextSpike)
            {
                nextSpike = Time.time + UnityEngine.Random.Range(30f, 60f);
                if (UnityEngine.Random.value < 0.4f)
                {
                    build += UnityEngine.Random.Range(4f, 9f);
                    // A spike shows as a twitch only while roaming below stage 4. A stage rise in
                    // the AddMadness call below then replaces the twitch with Transform.
                    if (Act == SealAct.Roam && hostStage < 4)
                    {
                        SetAct(SealAct.Twitch, 1.2f, null, UnityEngine.Random.Range(0, 2));
                    }
                }
            }
            AddMadness(build);
        }

        /// <summary>
        /// Scales the amount by MadnessSpeed and clamps the result. It syncs clients only when the
        /// integer part changes, so 24.9 to 25.2 sends 25. A higher stage starts a Transform act
        /// whose variant is the new stage.
        /// </summary>
        private void AddMadness(float amount)
        {
            madness = Mathf.Clamp(madness + amount * Cfg.MadnessSpeed.Value, 0f, 100f);
            if ((int)madness != syncedMadness)
            {
                SyncMadnessClientRpc((int)madness, Cfg.AttackDamage.Value);
            }
            int stage = StageOf(madness);
            if (stage > hostStage)
            {
                hostStage = stage;
                // Delays the first chase pause after a stage rise by 7–14 s.
                chaseBreak = Time.time + UnityEngine.Random.Range(7f, 14f);
                SetAct(SealAct.Transform, 1.5f, null, stage);
            }
        }

        /// <summary>
        /// Schedules the next decision 5–11 s ahead, divided by EventFrequency, which is floored at
        /// 0.1. Example: a frequency of 2 gives 2.5–5.5 s.
        /// </summary>
        private void BackToRoam()
        {
            nextDecision = Time.time + UnityEngine.Random.Range(5f, 11f) / Mathf.Max(0.1f, Cfg.EventFrequency.Value);
            SetAct(SealAct.Roam);
        }

        private bool TryStartChase()
        {
            PlayerControllerB player = NearestPlayer(45f);
            if (player == null)
            {
                return false;
            }
            SetAct(SealAct.Chase, 0f, player);
            return true;
        }

        /// <summary>
        /// Builds a weighted list of acts for the current host stage and draws one in proportion to
        /// its weight. Example at stage 1 with no nearby player or body: Roam 5, HeadTilt 3,
        /// StareWall 1 and Pancake 0.6 make a total of 9.6. A pick of 7 passes Roam (7−5=2) and
        /// lands on HeadTilt (2−3≤0).
        /// </summary>
        private void Decide()
        {
            PlayerControllerB near = NearestPlayer(16f);
            // Corpse search reaches 40 m from stage 3 and 14 m below it.
            DeadBodyInfo body = FindCorpse((hostStage >= 3) ? 40f : 14f);
            int stage = hostStage;
            List<KeyValuePair<SealAct, float>> options = new List<KeyValuePair<SealAct, float>>();
            Add(SealAct.Roam, (stage == 1) ? 5f : ((stage == 2) ? 3f : 2f));
            Add(SealAct.HeadTilt, (stage == 1) ? 3f : ((stage == 2) ? 2f : 0.5f));
            Add(SealAct.StareWall, (stage == 1) ? 1f : 2f);
            Add(SealAct.Pancake, (stage == 1) ? 0.6f : 1.2f);
            if (near != null)
            {
                // Follow is offered only at stages 1 and 2. Its zero weight at stage 3 and above
                // is dropped by Add.
                Add(SealAct.Follow, (stage == 1) ? 3f : ((stage == 2) ? 2f : 0f));
                Add(SealAct.StarePlayer, (stage == 1) ? 1f : 3f);
            }
            if (stage >= 2)
            {
                Add(SealAct.Twitch, (stage == 2) ? 2.5f : 3f);
                Add(SealAct.Spin, 2.2f);
                Add(SealAct.Talk, 2.2f);
                Add(SealAct.Meltdown, (stage == 2) ? 1f : 1.6f);
                Add(SealAct.Breakdown, (stage == 2) ? 1f : 1.6f);
            }
            if (stage >= 3)
            {
                Add(SealAct.Scream, 2.5f);
                // Fake charge and prank chase exist only at exactly stage 3, because stage 4 hunts
                // for real.
                if (near != null && stage == 3)
                {
                    Add(SealAct.FakeCharge, 2.5f);
                    Add(SealAct.PrankChase, 2.5f);
                }
            }
            if (body != null)
            {
                Add(SealAct.GoToCorpse, (stage == 1) ? 2f : ((stage == 2) ? 3f : 6f));
            }
            float total = 0f;
            foreach (KeyValuePair<SealAct, float> option in options)
            {
                total += option.Value;
            }
            float pick = UnityEngine.Random.value * total;
            // Roam is the result if floating-point rounding leaves the pick above zero after the
            // last option.
            SealAct chosen = SealAct.Roam;
            foreach (KeyValuePair<SealAct, float> option in options)
            {
                pick -= option.Value;
                if (pick <= 0f)
                {
                    chosen = option.Key;
                    break;
                }
            }
            switch (chosen)
            {
                // Choosing Roam changes no act. It reschedules the next decision and, 70% of the
                // time, plays a sound. Indices 4–5 are the weird clips from stage 3, and 0–3 are
                // the squeaks and honk below it.
                case SealAct.Roam:
                    nextDecision = Time.time + UnityEngine.Random.Range(5f, 11f) / Mathf.Max(0.1f, Cfg.EventFrequency.Value);
                    if (UnityEngine.Random.value < 0.7f)
                    {
                        PlaySoundClientRpc((byte)((stage >= 3) ? UnityEngine.Random.Range(4, 6) : UnityEngine.Random.Range(0, 4)), UnityEngine.Random.Range(0.9f, 1.15f));
                    }
                    break;
                case SealAct.Follow:
                    SetAct(chosen, UnityEngine.Random.Range(6f, 12f), near);
                    break;
                case SealAct.StarePlayer:
                    SetAct(chosen, UnityEngine.Random.Range(2.5f, 5f) + ((stage >= 3) ? 2f : 0f), near);
                    break;
                case SealAct.StareWall:
                    SetAct(chosen, UnityEngine.Random.Range(2.5f, 5f));
                    break;
                case SealAct.HeadTilt:
                    SetAct(chosen, 1.6f, near, UnityEngine.Random.Range(0, 6));
                    break;
                case SealAct.Twitch:
                    SetAct(chosen, UnityEngine.Random.Range(0.8f, 1.6f), null, UnityEngine.Random.Range(0, 2));
                    break;
                case SealAct.Spin:
                    SetAct(chosen, 1.4f, null, UnityEngine.Random.Range(0, 2));
                    break;
                case SealAct.Talk:
                    SetAct(chosen, 2.3f, near, RandomReply(), (stage >= 3) ? UnityEngine.Random.Range(0.6f, 1.4f) : UnityEngine.Random.Range(0.95f, 1.1f));
                    break;
                case SealAct.Meltdown:
                    SetAct(chosen, 2.6f, null, UnityEngine.Random.Range(0, SealAssets.Phrases.Length), (stage >= 3) ? 0.8f : 1f);
                    break;
                case SealAct.Breakdown:
                    SetAct(chosen, 3.2f, null, UnityEngine.Random.Range(0, SealAssets.Phrases.Length), (stage >= 3) ? 0.8f : 1f);
                    break;
                case SealAct.Pancake:
                    SetAct(chosen, 1.8f);
                    break;
                case SealAct.Scream:
                    SetAct(chosen, 1.5f, near, UnityEngine.Random.Range(0, 2));
                    break;
                case SealAct.FakeCharge:
                    SetAct(chosen, 6f, near);
                    break;
                case SealAct.PrankChase:
                    SetAct(chosen, UnityEngine.Random.Range(4f, 6f), near);
                    break;
                case SealAct.GoToCorpse:
                    // The corpse must be stored before SetAct, because SetAct reads it to set the
                    // destination.
                    corpse = body;
                    actTimeout = Time.time + 20f;
                    SetAct(chosen);
                    break;
            }
            // Only options with positive weight join the list, so a zero-weight act can never be
            // drawn.
            void Add(SealAct a, float weight)
            {
                if (weight > 0f)
                {
                    options.Add(new KeyValuePair<SealAct, float>(a, weight));
                }
            }
        }

        /// <summary>
        /// Picks a talk reply: 18% silence, 12% honk, and from stage 2 another 10% weird. The rest
        /// is a random phrase, so phrases get 70% at stage 1 and 60% from stage 2.
        /// </summary>
        private byte RandomReply()
        {
            float roll = UnityEngine.Random.value;
            if (roll < 0.18f)
            {
                return TalkSilence;
            }
            if (roll < 0.3f)
            {
                return TalkHonk;
            }
            if (roll < 0.4f && hostStage >= 2)
            {
                return TalkWeird;
            }
            return (byte)UnityEngine.Random.Range(0, SealAssets.Phrases.Length);
        }

        private float Dist(PlayerControllerB p)
        {
            return Vector3.Distance(transform.position, p.transform.position);
        }

        /// <summary>
        /// Null-safe wrapper around the base PlayerIsTargetable with fixed flags.
        /// </summary>
        private bool Targetable(PlayerControllerB p)
        {
            return p != null && PlayerIsTargetable(p, true, false, true);
        }

        private bool InsideShip()
        {
            StartOfRound round = StartOfRound.Instance;
            if (round != null && round.shipBounds != null)
            {
                // Tests a point half a metre above the seal's pivot against the ship bounds.
                // Without ship bounds the result is false.
                return round.shipBounds.bounds.Contains(transform.position + Vector3.up * 0.5f);
            }
            return false;
        }

        /// <summary>
        /// Removes the seal once the round has run and the ship phase is back, or while the ship is
        /// leaving with the seal inside it. Returns whether a despawn is under way. A
        /// network-spawned seal is despawned over the network, and any other seal is destroyed
        /// locally.
        /// </summary>
        private bool DespawnIfRoundOver()
        {
            StartOfRound round = StartOfRound.Instance;
            if (despawning || round == null)
            {
                return despawning;
            }
            if (!round.inShipPhase)
            {
                roundSeen = true;
            }
            if (!(roundSeen && round.inShipPhase) && !(round.shipIsLeaving && InsideShip()))
            {
                return false;
            }
            despawning = true;
            if (currentSearch != null && currentSearch.inProgress)
            {
                StopSearch(currentSearch);
            }
            if (NetworkObject != null && NetworkObject.IsSpawned)
            {
                NetworkObject.Despawn();
            }
            else
            {
                UnityEngine.Object.Destroy(gameObject);
            }
            return true;
        }

        /// <summary>
        /// Returns the closest targetable player strictly within range, or null. Every player
        /// script is checked, so StartOfRound.Instance must exist.
        /// </summary>
        private PlayerControllerB NearestPlayer(float range)
        {
            PlayerControllerB best = null;
            float bestDistance = range;
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (Targetable(player))
                {
                    float d = Dist(player);
                    if (d < bestDistance)
                    {
                        bestDistance = d;
                        best = player;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Returns the closest untasted, active body strictly within range that the agent can
        /// reach. The body must lie within 3 m of the navmesh and have a complete path to it. Paths
        /// are calculated only for candidates closer than the current best.
        /// </summary>
        private DeadBodyInfo FindCorpse(float range)
        {
            DeadBodyInfo best = null;
            float bestDistance = range;
            NavMeshPath path = new NavMeshPath();
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                DeadBodyInfo body = player.deadBody;
                if (body == null || body.deactivated || !body.gameObject.activeInHierarchy || tastedBodies.Contains(body.GetInstanceID()))
                {
                    continue;
                }
                float d = Vector3.Distance(transform.position, body.transform.position);
                if (d >= bestDistance || !NavMesh.SamplePosition(body.transform.position, out var hit, 3f, NavMesh.AllAreas) || !agent.isOnNavMesh || !agent.CalculatePath(hit.position, path) || path.status != NavMeshPathStatus.PathComplete)
                {
                    continue;
                }
                bestDistance = d;
                best = body;
            }
            return best;
        }

        /// <summary>
        /// Server-side act change. It sets up the agent for the new act, then applies the act
        /// locally and sends it to every client. The variant travels as a byte, so it must stay
        /// within 0..255.
        /// </summary>
        private void SetAct(SealAct act, float duration = 0f, PlayerControllerB player = null, int variant = 0, float pitch = 1f)
        {
            if (isEnemyDead)
            {
                return;
            }
            // Only these acts move the agent. Every other act stops it in place.
            bool movesAgent = act == SealAct.Roam || act == SealAct.Follow || act == SealAct.FakeCharge || act == SealAct.PrankChase || act == SealAct.Chase || act == SealAct.GoToCorpse;
            if (act != SealAct.Roam && currentSearch != null && currentSearch.inProgress)
            {
                StopSearch(currentSearch);
            }
            // Follow stops 2.6 m from the player so it does not push into them. Every other act
            // stops at the destination.
            agent.stoppingDistance = act == SealAct.Follow ? 2.6f : 0f;
            if (!movesAgent)
            {
                movingTowardsTargetPlayer = false;
                moveTowardsDestination = false;
                targetPlayer = null;
                destination = transform.position;
                if (agent.isOnNavMesh)
                {
                    agent.ResetPath();
                }
                agent.velocity = Vector3.zero;
                agent.speed = 0f;
                // A stationary act with a player turns the seal to face them on the horizontal
                // plane only. The check skips turning when the player is almost on top of the
                // seal, where the direction is undefined.
                if (player != null)
                {
                    Vector3 toPlayer = player.transform.position - transform.position;
                    toPlayer.y = 0f;
                    if (toPlayer.sqrMagnitude > 0.01f)
                    {
                        transform.rotation = Quaternion.LookRotation(toPlayer);
                    }
                }
            }
            else if (act == SealAct.Roam)
            {
                movingTowardsTargetPlayer = false;
                targetPlayer = null;
                // Returning to Roam restarts the search only if none is running, so repeated
                // BackToRoam calls keep the search progress.
                if (currentSearch == null || !currentSearch.inProgress)
                {
                    StartSearch(transform.position, roamSearch);
                }
            }
            else if (act == SealAct.GoToCorpse)
            {
                movingTowardsTargetPlayer = false;
                targetPlayer = null;
                if (corpse != null)
                {
                    SetDestinationToPosition(corpse.transform.position, checkForPath: false);
                }
            }
            else if (player != null)
            {
                SetMovingTowardsTargetPlayer(player);
                moveTowardsDestination = true;
            }
            ApplyAct(act, duration, player, variant, pitch);
            // The player ID −1 stands for no player. The client RPC maps it back to null.
            SetActClientRpc((byte)act, duration, player != null ? (int)player.playerClientId : -1, (byte)variant, pitch);
        }

        [ClientRpc]
        private void SetActClientRpc(byte act, float duration, int playerId, byte variant, float pitch)
        {
            // The host already ran ApplyAct inside SetAct, so it skips the repeat.
            if (IsServer)
            {
                return;
            }
            PlayerControllerB player = null;
            if (playerId >= 0 && playerId < StartOfRound.Instance.allPlayerScripts.Length)
            {
                player = StartOfRound.Instance.allPlayerScripts[playerId];
            }
            ApplyAct((SealAct)act, duration, player, variant, pitch);
        }

        [ClientRpc]
        private void SyncMadnessClientRpc(int value, int damage)
        {
            // Leaving stage 4, as CalmDown does, stops the voice to cut the evil loop. Clearing
            // nextEvilVoice lets the loop start at once if stage 4 comes back.
            bool wasEvil = Stage >= 4;
            syncedMadness = Mathf.Clamp(value, 0, 100);
            syncedDamage = damage;
            if (wasEvil && Stage < 4)
            {
                creatureVoice.Stop();
                nextEvilVoice = 0f;
            }
        }

        [ClientRpc]
        private void PlaySoundClientRpc(byte sound, float pitch)
        {
            if (isEnemyDead)
            {
                return;
            }
            string[] names = { "squeak1", "squeak2", "squeak3", "honk1", "weird1", "weird2" };
            // Indices past the list clamp to the last name, so 9 plays weird2.
            PlayVoice(SealAssets.Clip(names[Mathf.Min(sound, names.Length - 1)]), 0.7f, pitch);
        }

        /// <summary>
        /// At stage 4 petting makes the seal scream and adds no madness. Below stage 4 it adds 1
        /// and rolls: 55% happy, 20% excited (+3), 15% freeze for 2.5–4 s, and 10% twitch (+8).
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void PetServerRpc(int playerId)
        {
            if (CanInteract(playerId, out var player))
            {
                if (hostStage >= 4)
                {
                    SetAct(SealAct.Scream, 1f, player);
                    return;
                }
                AddMadness(1f);
                // The +1 may already have started Transform, and this check keeps a pet reaction
                // from overriding it.
                if (Act != SealAct.Transform && !isEnemyDead)
                {
                    float roll = UnityEngine.Random.value;
                    if (roll < 0.55f)
                    {
                        SetAct(SealAct.PetHappy, 1.6f, player, UnityEngine.Random.Range(0, 3));
                    }
                    else if (roll < 0.75f)
                    {
                        SetAct(SealAct.PetExcited, 2.2f, player);
                        AddMadness(3f);
                    }
                    else if (roll < 0.9f)
                    {
                        SetAct(SealAct.PetFreeze, UnityEngine.Random.Range(2.5f, 4f), player);
                    }
                    else
                    {
                        SetAct(SealAct.Twitch, 1.4f, player, 1);
                        AddMadness(8f);
                    }
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void TalkServerRpc(int playerId)
        {
            // Talking is allowed even during hunting acts when at stage 4, because at that stage
            // it calms the seal.
            if (!CanInteract(playerId, out var player, hostStage >= 4))
            {
                return;
            }
            if (hostStage >= 4)
            {
                CalmDown(player);
                return;
            }
            AddMadness(1.5f);
            if (Act != SealAct.Transform && !isEnemyDead)
            {
                // Reply pitch spreads wider as the stage climbs: about ±3–8% at stage 1, 0.85–1.2
                // at stage 2, and 0.6–1.4 from stage 3.
                float pitch = hostStage >= 3 ? UnityEngine.Random.Range(0.6f, 1.4f) : hostStage == 2 ? UnityEngine.Random.Range(0.85f, 1.2f) : UnityEngine.Random.Range(0.97f, 1.08f);
                SetAct(SealAct.Talk, 2.3f, player, RandomReply(), pitch);
            }
        }

        /// <summary>
        /// Resets madness and host stage to zero and 1 and restarts the spike timer. The zero sync
        /// stops the evil voice on every peer, and the PetHappy act replaces any chase.
        /// </summary>
        private void CalmDown(PlayerControllerB p)
        {
            madness = 0f;
            hostStage = 1;
            nextSpike = Time.time + UnityEngine.Random.Range(30f, 60f);
            SyncMadnessClientRpc(0, Cfg.AttackDamage.Value);
            SetAct(SealAct.PetHappy, 1.8f, p, UnityEngine.Random.Range(0, 3));
        }

        /// <summary>
        /// Checks whether a pet or talk is accepted. The seal must be alive, not stunned and off
        /// cooldown, the player ID must be in range, and the player must be alive,
        /// player-controlled and within 8 m. Unless the flag is set, chase, fake-charge, prank,
        /// taste and Transform acts refuse. Only an accepted interaction starts the shared 1.2 s
        /// cooldown.
        /// </summary>
        private bool CanInteract(int playerId, out PlayerControllerB p, bool evenWhileHunting = false)
        {
            p = null;
            if (isEnemyDead || Time.time < interactReady || stunNormalizedTimer > 0f)
            {
                return false;
            }
            if (playerId < 0 || playerId >= StartOfRound.Instance.allPlayerScripts.Length)
            {
                return false;
            }
            p = StartOfRound.Instance.allPlayerScripts[playerId];
            if (p == null || p.isPlayerDead || !p.isPlayerControlled || Dist(p) > 8f)
            {
                return false;
            }
            if (!evenWhileHunting && (Act == SealAct.Chase || Act == SealAct.FakeCharge || Act == SealAct.PrankChase || Act == SealAct.Taste || Act == SealAct.Transform))
            {
                return false;
            }
            interactReady = Time.time + 1.2f;
            return true;
        }

        private void OnLocalPet(PlayerControllerB player)
        {
            // Each peer's trigger fires locally, and only the interacting player's own client
            // sends the RPC.
            if (player != null && !isEnemyDead && player == GameNetworkManager.Instance.localPlayerController)
            {
                PetServerRpc((int)player.playerClientId);
            }
        }

        private void OnLocalTalk(PlayerControllerB player)
        {
            if (player != null && !isEnemyDead && player == GameNetworkManager.Instance.localPlayerController)
            {
                TalkServerRpc((int)player.playerClientId);
            }
        }

        /// <summary>
        /// Records the act on this peer and plays its sounds and speech. It runs on the server and
        /// on every client. It does nothing when the seal is dead, unless the act is Dead. The
        /// stage comes from the synced madness.
        /// </summary>
        private void ApplyAct(SealAct act, float duration, PlayerControllerB player, int variant, float pitch)
        {
            if (isEnemyDead && act != SealAct.Dead)
            {
                return;
            }
            Act = act;
            ActStart = Time.time;
            ActDuration = duration;
            ActPlayer = player;
            ActVariant = variant;
            int stage = Stage;
            switch (act)
            {
                case SealAct.Follow:
                    PlayVoice(SealAssets.Clip("squeak1"), 0.7f, 1f);
                    break;
                case SealAct.StarePlayer:
                    if (stage >= 3)
                    {
                        PlayVoice(SealAssets.Clip("weird1"), 0.35f, 0.7f);
                    }
                    break;
                case SealAct.HeadTilt:
                    // Variants 0–5 map to squeak1..3 by taking the variant mod 3 plus 1, so
                    // variant 4 plays squeak2.
                    PlayVoice(SealAssets.Clip("squeak" + (variant % 3 + 1)), 0.7f, 1f);
                    break;
                case SealAct.Twitch:
                    PlayVoice(SealAssets.Clip((stage >= 2) ? ((variant % 2 == 0) ? "weird1" : "weird2") : "tinysqueak"), 0.7f, 1f);
                    break;
                case SealAct.Spin:
                    PlayVoice(SealAssets.Clip("honk1"), 0.8f, 1.1f);
                    break;
                case SealAct.Meltdown:
                    SayPhrase(variant, pitch);
                    if (stage >= 3)
                    {
                        PlaySfx(SealAssets.Clip("scream1"), 0.45f);
                    }
                    break;
                case SealAct.Breakdown:
                    SayPhrase(variant, pitch);
                    break;
                case SealAct.FakeCharge:
                    PlayVoice(SealAssets.Clip("scream1"), 0.9f, 1.15f);
                    break;
                case SealAct.FakeSqueak:
                    PlayVoice(SealAssets.Clip((variant == 0) ? "tinysqueak" : "honk2"), (variant == 0) ? 0.6f : 0.9f, 1f);
                    break;
                case SealAct.PrankChase:
                    PlayVoice(SealAssets.Clip("honk2"), 0.9f, 1.2f);
                    break;
                case SealAct.Sniff:
                    PlaySfx(SealAssets.Clip("sniff"), 0.8f);
                    break;
                case SealAct.Taste:
                    PlaySfx(SealAssets.Clip("lick"), 0.9f);
                    break;
                case SealAct.Celebrate:
                    PlayVoice(SealAssets.Clip("celebrate"), 0.9f, (stage >= 3) ? 0.8f : 1f);
                    break;
                case SealAct.Pancake:
                    PlaySfx(SealAssets.Clip("pancake"), 0.9f);
                    break;
                case SealAct.PetHappy:
                    PlayVoice(SealAssets.Clip("squeak" + (variant % 3 + 1)), 0.8f, 1.05f);
                    break;
                case SealAct.PetExcited:
                    PlayVoice(SealAssets.Clip("honk2"), 0.9f, 1.3f);
                    PlaySfx(SealAssets.Clip("squeak2"), 0.7f);
                    break;
                case SealAct.Talk:
                    switch (variant)
                    {
                        case TalkSilence:
                            break;
                        case TalkHonk:
                            PlayVoice(SealAssets.Clip("honk2"), 0.9f, pitch);
                            break;
                        case TalkWeird:
                            PlayVoice(SealAssets.Clip("weird2"), 0.8f, pitch);
                            break;
                        default:
                            SayPhrase(variant, pitch);
                            break;
                    }
                    break;
                case SealAct.Scream:
                    PlayVoice(SealAssets.Clip((variant % 2 == 0) ? "scream1" : "scream2"), 1f, 1f);
                    break;
                case SealAct.Transform:
                    // For Transform the variant is the new stage. Reaching stage 4 plays a quieter
                    // transform clip, shows the text and starts the evil voice loop.
                    PlayVoice(SealAssets.Clip("transform"), (variant >= 4) ? 0.5f : 1f, 1f);
                    if (variant >= 4)
                    {
                        Say("MADNESS!!!");
                        PlayEvilVoice();
                    }
                    break;
            }
        }

        /// <summary>
        /// Plays the evil clip and schedules the next repeat for the clip length plus 1.2 s later.
        /// </summary>
        private void PlayEvilVoice()
        {
            AudioClip clip = SealAssets.Clip("evil");
            nextEvilVoice = Time.time + clip.length + 1.2f;
            PlayVoice(clip, 1f, 1f);
        }

        /// <summary>
        /// Plays the clip named "phrase" plus the index and shows the matching text. Indices
        /// outside the phrase table are ignored.
        /// </summary>
        private void SayPhrase(int index, float pitch)
        {
            if (index >= 0 && index < SealAssets.Phrases.Length)
            {
                PlayVoice(SealAssets.Clip("phrase" + index), 1f, pitch);
                Say(SealAssets.Phrases[index]);
            }
        }

        private void Say(string text)
        {
            if (speech != null)
            {
                // Shows the text for 2.6 s.
                speech.Show(text, 2.6f);
            }
        }

        internal void PlayVoice(AudioClip clip, float volume, float pitch)
        {
            // Pitch is clamped to 0.4–2, so a request of 3 plays at 2.
            creatureVoice.pitch = Mathf.Clamp(pitch, 0.4f, 2f);
            creatureVoice.PlayOneShot(clip, volume);
        }

        internal void PlaySfx(AudioClip clip, float volume)
        {
            creatureSFX.PlayOneShot(clip, volume);
        }

        /// <summary>
        /// Deals contact damage only during a chase at synced stage 4, at most once per second, and
        /// never to a player in the hangar ship room.
        /// </summary>
        public override void OnCollideWithPlayer(Collider other)
        {
            base.OnCollideWithPlayer(other);
            if (!isEnemyDead && Act == SealAct.Chase && Stage >= 4 && timeSinceHittingLocalPlayer >= 1f && stunNormalizedTimer <= 0f)
            {
                PlayerControllerB player = MeetsStandardPlayerCollisionConditions(other);
                if (player != null && !player.isInHangarShipRoom)
                {
                    timeSinceHittingLocalPlayer = 0f;
                    player.DamagePlayer(syncedDamage, hasDamageSFX: true, callRPC: true, CauseOfDeath.Mauling);
                }
            }
        }

        /// <summary>
        /// Subtracts the hit force from enemyHP after the base handling. The owner kills the seal
        /// at zero or below. Otherwise a server that owns the seal adds 12 madness, so being hit
        /// drives the seal toward stage 4. Example: health 3 and two hits of force 1 leave 1 HP and
        /// add 24 madness.
        /// </summary>
        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
            if (isEnemyDead)
            {
                return;
            }
            enemyHP -= force;
            if (IsOwner)
            {
                if (enemyHP <= 0)
                {
                    KillEnemyOnOwnerClient();
                }
                else if (IsServer)
                {
                    AddMadness(12f);
                }
            }
        }

        public override void KillEnemy(bool destroy = false)
        {
            base.KillEnemy(destroy);
            // Writes the Dead act directly instead of using SetAct, because SetAct and ApplyAct
            // skip dead seals.
            Act = SealAct.Dead;
            ActStart = Time.time;
            ActDuration = 0f;
            ActPlayer = null;
            if (petTrigger != null)
            {
                petTrigger.interactable = false;
            }
            if (talkTrigger != null)
            {
                talkTrigger.interactable = false;
            }
            // Only the server runs the roam search, so only the server stops it.
            if (IsServer && currentSearch != null && currentSearch.inProgress)
            {
                StopSearch(currentSearch);
            }
        }
    }
}
