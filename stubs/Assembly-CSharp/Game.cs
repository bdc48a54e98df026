// Stand-in for the game's own types (Assembly-CSharp) that the plug-in reads or fills: the round, the
// players and their bodies, the HUD, interact triggers, scan nodes, the bestiary and enemy types. Each keeps
// what is set on it; the example plays the game's part around them.
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public ulong playerClientId;
        public int health = 100;
        public bool isPlayerControlled, isPlayerDead, isInHangarShipRoom, isInsideFactory;
        public DeadBodyInfo deadBody;

        // At 0 health the player dies where they stand and leaves a body there.
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = false, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown)
        {
            // The sound, RPC and cause-of-death arguments change nothing here, whereas the game
            // passes the cause on to the player's death.
            if (isPlayerDead) return;
            health = Mathf.Max(0, health - damageNumber);
            if (health > 0) return;
            isPlayerDead = true;
            GameObject body = new GameObject("Body of " + name);
            body.transform.position = transform.position;
            deadBody = body.AddComponent<DeadBodyInfo>();
        }
    }
}

public enum CauseOfDeath { Unknown, Mauling }

public class DeadBodyInfo : MonoBehaviour
{
    public bool deactivated;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public bool allPlayersDead, inShipPhase = true, shipIsLeaving;
    public Camera activeCamera;
    public AudioSource speakerAudioSource;
    public Collider shipBounds;

    private void Awake() => Instance = this;

    private void Update() => allPlayersDead = allPlayerScripts.All(p => p.isPlayerDead);
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;
    public GameObject[] insideAINodes, outsideAINodes;

    private void Awake() => Instance = this;
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    public TextMeshProUGUI[] controlTipLines;

    private void Awake() => Instance = this;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}

[Serializable]
public class InteractEvent : UnityEvent<PlayerControllerB> { }

[Serializable]
public class InteractEventFloat : UnityEvent<float> { }

public class InteractTrigger : MonoBehaviour
{
    public string hoverTip = "", disabledHoverTip = "", holdTip = "";
    public Sprite hoverIcon;
    public bool interactable = true, oneHandedItemAllowed = true, twoHandedItemAllowed, holdInteraction, interactCooldown = true,
        specialCharacterAnimation, triggerOnce;
    public float timeToHold = 0.5f, cooldownTime = 1f;
    public InteractEvent onInteract, onInteractEarly, onStopInteract, onCancelAnimation;
    public InteractEventFloat holdingInteractEvent;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText = "", subText = "";
    public int nodeType, minRange = 5, maxRange = 7, creatureScanID = -1;
    public bool requiresLineOfSight = true;
}

public class TerminalNode : ScriptableObject
{
    public string creatureName = "", displayText = "";
    public bool clearPreviousText;
    public int maxCharactersToType = 25, creatureFileID = -1;
}

public class TerminalKeyword : ScriptableObject { }

// The terminal's bestiary: creatureFileID is an entry's index here.
public static class Terminal
{
    /// <summary>
    /// A static list in this stub. In the game, Terminal is a component and enemyFiles belongs to
    /// its instance.
    /// </summary>
    public static readonly List<TerminalNode> enemyFiles = new List<TerminalNode>();
}

[Serializable]
public class EnemyBehaviourState { }

public class EnemyType : ScriptableObject
{
    public string enemyName = "";
    public GameObject enemyPrefab;
    public bool isOutsideEnemy, isDaytimeEnemy, useNumberSpawnedFalloff, canDie = true, destroyOnDeath = true, canBeStunned = true,
        canSeeThroughFog;
    public float PowerLevel = 1f, stunTimeMultiplier = 1f, doorSpeedMultiplier = 1f, loudnessMultiplier = 1f, pushPlayerForce,
        pushPlayerDistance;
    public int MaxCount = 1;
    public AnimationCurve probabilityCurve, numberSpawnedFalloff;
    public AudioClip hitBodySFX, stunSFX, deathSFX;
}
