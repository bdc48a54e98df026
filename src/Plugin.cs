/*
 * Registers the seal enemy with the game when the plugin loads. Awake binds the config, runs this
 * assembly's initialise-on-load methods and loads the embedded model, texture and sounds. It then
 * builds two enemy types that share one bestiary entry and differ only in prefab name, outdoor
 * flag and spawn type. CreateSeal builds each network prefab in code: a nav agent, two audio
 * sources, a bone hierarchy from SealAssets.Parts, a hitbox, a scan node and two interact
 * triggers, all handed to an EvilSealAI component. The order of Awake matters because CreateSeal
 * reads both BoundConfig and the loaded SealAssets data.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using EvilSealMF.Configuration;
using LethalLib.Modules;
using UnityEngine;
using UnityEngine.AI;

namespace EvilSealMF
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("evaisa.lethallib")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "EvilSealMF";
        public const string ModName = "Evil Seal MF";
        public const string ModVersion = "1.0.1";
        public const string EnemyName = "Evil Seal MF";

        /// <summary>
        /// Other classes use this logger too, such as SealAssets.GetMaterial and
        /// SealSpeech.TryCreate, so it is set first in Awake.
        /// </summary>
        internal static ManualLogSource Logger;
        internal static EnemyType IndoorType;
        internal static EnemyType OutdoorType;
        internal static TerminalNode InfoNode;

        /// <summary>
        /// CreateSeal reads speed, health and max count from this, so those values are fixed into
        /// the prefabs when Awake builds them.
        /// </summary>
        internal static PluginConfig BoundConfig { get; private set; }

        void Awake()
        {
            Logger = base.Logger;
            BoundConfig = new PluginConfig(Config);
            InitializeNetworkBehaviours();
            // This must run before CreateSeal, which walks SealAssets.Parts and fetches clips by
            // name. Load throws if the model or skin texture is absent, and that stops Awake
            // before anything is registered.
            SealAssets.Load();

            // One terminal entry is made and passed to both registrations below, so indoor and
            // outdoor seals share the same bestiary page.
            InfoNode = ScriptableObject.CreateInstance<TerminalNode>();
            InfoNode.name = "EvilSealMFFile";
            InfoNode.creatureName = EnemyName;
            InfoNode.clearPreviousText = true;
            InfoNode.maxCharactersToType = 35;
            InfoNode.displayText =
                "EVIL SEAL MF\n\n" +
                "Sigurd's danger level: starts at 0%, ends at \"RUN\"\n\n" +
                "Scientific name: Phoca malevola\n\n" +
                "A round, squishy seal with big glossy eyes. Found inside facilities and out on " +
                "the surface. It likes being petted and will answer if you talk to it, although " +
                "nobody has worked out what it is on about.\n\n" +
                "Its behaviour gets stranger the longer it is around people. Staring, spinning and " +
                "an interest in the deceased are early signs. When the eyes turn yellow it is time to " +
                "be somewhere else.\n\n" +
                "i petted it. it said it uses ubuntu. jess petted it. it ate jess. do not pet it. " +
                "(i am going to pet it again)\n\n";

            IndoorType = CreateSeal(ModGuid, false);
            // The outdoor type gets a distinct object name, so each type is built as its own
            // network prefab.
            OutdoorType = CreateSeal(ModGuid + "Outside", true);
            // This is called only after both IndoorType and OutdoorType are assigned.
            EvilSealAI.RefreshSpawnCaps();

            // Spawn weights are read from config once here. The indoor type joins the default
            // spawn pool and the outdoor type the outside pool, on every level type.
            Enemies.RegisterEnemy(IndoorType, BoundConfig.IndoorSpawnWeight.Value,
                Levels.LevelTypes.All, Enemies.SpawnType.Default, InfoNode, null);
            Enemies.RegisterEnemy(OutdoorType, BoundConfig.OutdoorSpawnWeight.Value,
                Levels.LevelTypes.All, Enemies.SpawnType.Outside, InfoNode, null);

            Logger.LogInfo($"{ModName} {ModVersion} loaded. Indoor weight {BoundConfig.IndoorSpawnWeight.Value}, " +
                $"outdoor weight {BoundConfig.OutdoorSpawnWeight.Value}.");
        }

        /// <summary>
        /// NameToLayer returns -1 for a layer name the project does not define, and only then is
        /// the fallback number returned.
        /// </summary>
        static int Layer(string name, int fallback)
        {
            int layer = LayerMask.NameToLayer(name);
            return layer >= 0 ? layer : fallback;
        }

        static EnemyType CreateSeal(string objectName, bool outside)
        {
            int enemyLayer = Layer("Enemies", 19);

            GameObject prefab = NetworkPrefabs.CreateNetworkPrefab(objectName);
            prefab.layer = enemyLayer;
            prefab.tag = "Enemy";

            NavMeshAgent agent = prefab.AddComponent<NavMeshAgent>();
            agent.radius = 0.55f;
            agent.height = 1.3f;
            agent.baseOffset = 0f;
            agent.speed = BoundConfig.MoveSpeed.Value;
            agent.angularSpeed = 420f;
            agent.acceleration = 30f;
            agent.stoppingDistance = 0f;
            agent.autoBraking = true;
            agent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;

            // This local helper captures prefab. Each source is fully 3D and fades linearly from
            // full volume at 2 units to silence at maxDist, so the voice (32) carries further than
            // the effects (18).
            AudioSource MakeAudio(string name, float maxDist)
            {
                GameObject source = new GameObject(name);
                source.transform.SetParent(prefab.transform, false);
                source.transform.localPosition = new Vector3(0f, 1f, 0.5f);
                AudioSource audio = source.AddComponent<AudioSource>();
                audio.playOnAwake = false;
                audio.spatialBlend = 1f;
                audio.dopplerLevel = 0.3f;
                audio.rolloffMode = AudioRolloffMode.Linear;
                audio.minDistance = 2f;
                audio.maxDistance = maxDist;
                return audio;
            }

            AudioSource voice = MakeAudio("Voice", 32f);
            AudioSource sfx = MakeAudio("SFX", 18f);

            // Every bone hangs under this one object, so scaling it by ModelScale scales all part
            // meshes and offsets together. The colliders and triggers sit on the prefab root and
            // keep their own sizes.
            GameObject model = new GameObject("Model");
            model.transform.SetParent(prefab.transform, false);
            model.transform.localScale = Vector3.one * EvilSealAI.ModelScale;
            model.layer = enemyLayer;

            // Parts are built in list order and a parent is looked up by index in bones, so a
            // parent must come earlier in Parts than its children. A negative Parent puts the part
            // directly under Model.
            Transform[] bones = new Transform[SealAssets.Parts.Count];
            for (int i = 0; i < SealAssets.Parts.Count; i++)
            {
                SealAssets.Part part = SealAssets.Parts[i];
                GameObject bone = new GameObject(part.Name);
                bone.layer = enemyLayer;
                bone.transform.SetParent(part.Parent < 0 ? model.transform : bones[part.Parent], false);
                bone.transform.localPosition = part.Position;

                // A part with no mesh (zero vertices in the model file) stays an empty transform
                // that only positions its children. No material is assigned to the renderer here.
                if (part.Mesh != null)
                {
                    bone.AddComponent<MeshFilter>().sharedMesh = part.Mesh;
                    bone.AddComponent<MeshRenderer>();
                }
                bones[i] = bone.transform;
            }
            SealVisual visual = model.AddComponent<SealVisual>();

            GameObject eye = new GameObject("Eye");
            eye.transform.SetParent(prefab.transform, false);
            eye.transform.localPosition = new Vector3(0f, 1.2f, 0.8f);

            GameObject collider = new GameObject("Collision")
            {
                layer = enemyLayer,
                tag = "Enemy"
            };
            collider.transform.SetParent(prefab.transform, false);
            // The trigger box is 1 wide, 1.3 tall and 2 long, centred at height 0.65, so its
            // bottom sits at the prefab origin.
            BoxCollider hitbox = collider.AddComponent<BoxCollider>();
            hitbox.isTrigger = true;
            hitbox.center = new Vector3(0f, 0.65f, 0f);
            hitbox.size = new Vector3(1.0f, 1.3f, 2.0f);

            GameObject scanRoot = new GameObject("ScanNode")
            {
                layer = Layer("ScanNode", 22)
            };
            scanRoot.transform.SetParent(prefab.transform, false);
            scanRoot.transform.localPosition = new Vector3(0f, 1.0f, 0.3f);
            // The player's scanner picks up this 0.4 box between 1 and 14 units away, and only
            // with line of sight.
            BoxCollider scanCollider = scanRoot.AddComponent<BoxCollider>();
            scanCollider.isTrigger = true;
            scanCollider.size = Vector3.one * 0.4f;
            ScanNodeProperties scanNode = scanRoot.AddComponent<ScanNodeProperties>();
            scanNode.headerText = "Evil Seal MF";
            scanNode.subText = "Pet at your own risk";
            scanNode.nodeType = 1;
            scanNode.minRange = 1;
            scanNode.maxRange = 14;
            scanNode.requiresLineOfSight = true;
            scanNode.creatureScanID = -1;

            // Both triggers share these settings: a single click with either hand full,
            // repeatable, with a 0.8 second cooldown between uses.
            InteractTrigger MakeTrigger(string name, Vector3 centre, Vector3 size, string tip)
            {
                GameObject zone = new GameObject(name)
                {
                    layer = Layer("InteractableObject", 9),
                    tag = "InteractTrigger"
                };
                zone.transform.SetParent(prefab.transform, false);
                BoxCollider box = zone.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.center = centre;
                box.size = size;

                InteractTrigger trigger = zone.AddComponent<InteractTrigger>();
                trigger.hoverTip = tip;
                trigger.disabledHoverTip = "";
                trigger.holdTip = "";
                trigger.interactable = true;
                trigger.oneHandedItemAllowed = true;
                trigger.twoHandedItemAllowed = true;
                trigger.holdInteraction = false;
                trigger.timeToHold = 0.3f;
                trigger.interactCooldown = true;
                trigger.cooldownTime = 0.8f;
                trigger.specialCharacterAnimation = false;
                trigger.triggerOnce = false;
                return trigger;
            }

            // The pet zone covers the body toward the back. The talk zone is a smaller box at head
            // height, just behind the Eye point at z 0.8, so which one a player hovers depends on
            // where they aim.
            InteractTrigger petTrigger = MakeTrigger("PetTrigger",
                new Vector3(0f, 0.45f, -0.25f), new Vector3(1.0f, 0.9f, 1.5f), "Pet the seal : [LMB]");
            InteractTrigger talkTrigger = MakeTrigger("TalkTrigger",
                new Vector3(0f, 1.2f, 0.72f), new Vector3(0.75f, 0.7f, 0.75f), "Talk to the MF : [LMB]");

            EnemyType type = ScriptableObject.CreateInstance<EnemyType>();
            type.name = objectName;
            type.enemyName = EnemyName;
            type.enemyPrefab = prefab;
            type.isOutsideEnemy = outside;
            type.isDaytimeEnemy = false;
            type.PowerLevel = 1f;
            type.MaxCount = BoundConfig.MaxSeals.Value;
            // Both curves are flat at 1 across the 0 to 1 range, so the spawn chance does not
            // change with time.
            type.probabilityCurve = AnimationCurve.Constant(0f, 1f, 1f);
            type.numberSpawnedFalloff = AnimationCurve.Constant(0f, 1f, 1f);
            type.useNumberSpawnedFalloff = false;
            type.canDie = true;
            type.destroyOnDeath = false;
            type.canBeStunned = true;
            type.stunTimeMultiplier = 1f;
            type.doorSpeedMultiplier = 1.2f;
            type.loudnessMultiplier = 1f;
            type.canSeeThroughFog = false;
            type.pushPlayerForce = 0.3f;
            type.pushPlayerDistance = 0.9f;

            // SealAssets.Clip throws KeyNotFoundException if a sound was not among the embedded
            // .wav resources, which would abort Awake before registration.
            type.hitBodySFX = SealAssets.Clip("squeak3");
            type.stunSFX = SealAssets.Clip("weird1");
            type.deathSFX = SealAssets.Clip("die");

            EvilSealAI ai = prefab.AddComponent<EvilSealAI>();
            ai.enemyType = type;
            ai.creatureVoice = voice;
            ai.creatureSFX = sfx;
            ai.eye = eye.transform;
            ai.dieSFX = SealAssets.Clip("die");
            ai.enemyHP = BoundConfig.Health.Value;
            ai.AIIntervalTime = 0.2f;
            ai.updatePositionThreshold = 0.35f;
            ai.syncMovementSpeed = 0.2f;
            ai.exitVentAnimationTime = 1f;
            // The behaviour state list is deliberately empty; everything else above is passed to
            // the AI by reference.
            ai.enemyBehaviourStates = new EnemyBehaviourState[0];
            ai.petTrigger = petTrigger;
            ai.talkTrigger = talkTrigger;
            ai.scanNode = scanNode;

            // This points the detector on the Collision child at the AI component on the root, so
            // contact with the hitbox is reported to that script.
            collider.AddComponent<EnemyAICollisionDetect>().mainScript = ai;

            return type;
        }

        /// <summary>
        /// Scans every type in this assembly for non-public static or instance methods marked
        /// RuntimeInitializeOnLoadMethod, and invokes each one with no target and no arguments.
        /// Awake calls it before any prefab is built.
        /// </summary>
        static void InitializeNetworkBehaviours()
        {
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(
                    BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance))
                {
                    if (method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).Length > 0)
                    {
                        method.Invoke(null, null);
                    }
                }
            }
        }
    }
}
