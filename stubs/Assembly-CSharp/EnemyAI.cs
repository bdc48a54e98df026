// Stand-in for the game's EnemyAI (Assembly-CSharp), the base of every enemy, as the host runs it: the AI
// interval, moving toward a destination or a player, node-to-node searches, stuns, hits and death.
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class AISearchRoutine
{
    public bool loopSearch, randomized, inProgress;
    public float searchWidth = 200f;
    public Vector3 startOfSearch;
    public GameObject currentTargetNode;
    public readonly List<GameObject> visitedNodes = new List<GameObject>();
}

public abstract class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public AudioSource creatureVoice, creatureSFX;
    public AudioClip dieSFX;
    public Transform eye;
    public int enemyHP = 3;
    public float AIIntervalTime = 0.2f, updatePositionThreshold = 1f, syncMovementSpeed = 0.22f, exitVentAnimationTime = 1f;
    public EnemyBehaviourState[] enemyBehaviourStates;
    public bool isOutside, isEnemyDead, movingTowardsTargetPlayer, moveTowardsDestination = true;
    public GameObject[] allAINodes;
    public NavMeshAgent agent;
    public float stunNormalizedTimer;
    public AISearchRoutine currentSearch;
    public PlayerControllerB targetPlayer;
    public Vector3 destination;
    private float intervalTimer;

    public virtual void Start()
    {
        agent = GetComponentInChildren<NavMeshAgent>();
    }

    public virtual void Update()
    {
        if (isEnemyDead) return;
        stunNormalizedTimer = Mathf.Max(0f, stunNormalizedTimer - Time.deltaTime);
        intervalTimer -= Time.deltaTime;
        if (intervalTimer <= 0.001f)
        {
            intervalTimer += AIIntervalTime;
            DoAIInterval();
        }
    }

    public virtual void DoAIInterval()
    {
        if (currentSearch != null && currentSearch.inProgress) ContinueSearch();
        if (movingTowardsTargetPlayer && targetPlayer != null) destination = targetPlayer.transform.position;
        if (moveTowardsDestination) agent.SetDestination(destination);
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch)
    {
        currentSearch = newSearch;
        currentSearch.startOfSearch = startOfSearch;
        currentSearch.inProgress = true;
        currentSearch.currentTargetNode = null;
        currentSearch.visitedNodes.Clear();
        ContinueSearch();
    }

    public void StopSearch(AISearchRoutine search)
    {
        search.inProgress = false;
        search.currentTargetNode = null;
    }

    // Walks on to the next node within the search width once the current one is reached.
    private void ContinueSearch()
    {
        AISearchRoutine search = currentSearch;
        if (search.currentTargetNode != null && Vector3.Distance(transform.position, search.currentTargetNode.transform.position) > 1.5f) return;
        List<GameObject> left = (allAINodes ?? new GameObject[0]).Where(n => n != null && !search.visitedNodes.Contains(n)
            && Vector3.Distance(n.transform.position, search.startOfSearch) <= search.searchWidth).ToList();
        if (left.Count == 0 && search.loopSearch && search.visitedNodes.Count > 0)
        {
            search.visitedNodes.Clear();
            ContinueSearch();
            return;
        }
        if (left.Count == 0)
        {
            search.inProgress = false;
            return;
        }
        GameObject next = search.randomized ? left[Random.Range(0, left.Count)]
            : left.OrderBy(n => Vector3.Distance(n.transform.position, transform.position)).First();
        search.visitedNodes.Add(next);
        search.currentTargetNode = next;
        SetDestinationToPosition(next.transform.position);
    }

    /// <summary>
    /// Here checkForPath is ignored and true is always returned. In the game, with checkForPath
    /// set, the position is first moved onto the NavMesh and false is returned when no path reaches
    /// it.
    /// </summary>
    public bool SetDestinationToPosition(Vector3 position, bool checkForPath = false)
    {
        moveTowardsDestination = true;
        movingTowardsTargetPlayer = false;
        destination = position;
        return true;
    }

    public void SetMovingTowardsTargetPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        movingTowardsTargetPlayer = true;
    }

    // The fourth flag is the game's own; nothing on this level depends on it.
    public bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false, bool fourthFlag = false) =>
        playerScript.isPlayerControlled && !playerScript.isPlayerDead && !(cannotBeInShip && playerScript.isInHangarShipRoom)
        && (overrideInsideFactoryCheck || playerScript.isInsideFactory != isOutside);

    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other)
    {
        PlayerControllerB player = other.GetComponent<PlayerControllerB>();
        // This stub checks only the player. The game's version also returns null when the enemy
        // itself is dead.
        return player != null && player == GameNetworkManager.Instance.localPlayerController && !player.isPlayerDead && player.isPlayerControlled ? player : null;
    }

    public virtual void OnCollideWithPlayer(Collider other) { }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (playHitSFX && enemyType.hitBodySFX != null) creatureSFX.PlayOneShot(enemyType.hitBodySFX);
    }

    public void KillEnemyOnOwnerClient() => KillEnemy();

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        creatureVoice.PlayOneShot(dieSFX);
        agent.enabled = false;
        if (destroy) Destroy(gameObject);
    }
}

// Passes a player's touch on the enemy's trigger to the enemy.
public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;

    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player")) mainScript.OnCollideWithPlayer(other);
    }
}
