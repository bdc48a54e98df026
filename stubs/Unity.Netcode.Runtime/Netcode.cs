// Stand-in for Netcode for GameObjects (Unity.Netcode.Runtime). This program is always the host: it is the
// server and owns every object, and an RPC is a plain call that runs here.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; private set; }

        public void Spawn() => IsSpawned = true;

        public void Despawn()
        {
            IsSpawned = false;
            Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => true;
        public bool IsOwner => true;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();

        public virtual void OnDestroy() { }
    }
}
