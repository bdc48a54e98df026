// Stand-in for Unity's navigation (UnityEngine.AIModule). This level is flat and open, so every point is on
// the navmesh, every path is complete, and an agent walks straight at its speed.
namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float radius = 0.5f, height = 2f, baseOffset, speed = 3.5f, angularSpeed = 120f, acceleration = 8f, stoppingDistance;
        public bool autoBraking = true;
        public ObstacleAvoidanceType obstacleAvoidanceType;
        public Vector3 velocity;
        private Vector3 target;
        private bool hasPath;

        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;

        public bool SetDestination(Vector3 destination)
        {
            target = destination;
            hasPath = true;
            return true;
        }

        public void ResetPath() => hasPath = false;

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        /// <summary>
        /// Moves at full speed from the first frame and turns in one step, ignoring acceleration,
        /// angularSpeed, autoBraking, radius and obstacle avoidance, all of which a Unity agent
        /// uses.
        /// </summary>
        internal override void Simulate(float deltaTime)
        {
            Vector3 toTarget = target - transform.position;
            float step = Mathf.Min(speed * deltaTime, toTarget.magnitude - stoppingDistance);
            if (!hasPath || step <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            velocity = toTarget.normalized * speed;
            transform.position += toTarget.normalized * step;
            Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
            if (flat.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
