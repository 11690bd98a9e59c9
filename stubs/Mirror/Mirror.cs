// Stand-in for Mirror networking (Mirror, Mirror.SimpleWeb): host mode in one process, without a transport.
// The server and one local client live here; messages the client sends reach the server's handlers, as copies,
// in the next NetworkManager.LateUpdate; commands and target RPCs run where they are called.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage
    {
    }

    /// <summary>
    /// A field marked with this attribute is never sent to clients in this stub, unlike in Mirror,
    /// whose weaver syncs it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    /// <summary>
    /// A plain List here whose changes go nowhere, unlike Mirror's SyncList, which sends each
    /// change to clients.
    /// </summary>
    public class SyncList<T> : List<T>
    {
    }

    public enum TransportError { Refused }

    public enum SceneOperation { Normal }

    public abstract class Transport : MonoBehaviour
    {
        public static Transport active;
    }

    public class NetworkManagerHUD : MonoBehaviour
    {
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity { get { return GetComponent<NetworkIdentity>(); } }
        public bool isServer { get { return netIdentity != null && netIdentity.isServer; } }
        public bool isLocalPlayer { get { return netIdentity != null && netIdentity.isLocalPlayer; } }
    }

    public class NetworkConnection
    {
        public readonly int connectionId;
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();
        public bool isReady;

        protected NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public override string ToString()
        {
            return $"connection({connectionId})";
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public readonly string address;

        public NetworkConnectionToClient(int networkConnectionId, string clientAddress = "localhost") : base(networkConnectionId)
        {
            address = clientAddress;
        }
    }

    public static class NetworkServer
    {
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        static readonly List<NetworkIdentity> spawned = new List<NetworkIdentity>();
        static uint nextNetId = 1;

        public static bool active { get; internal set; }

        /// <summary>
        /// requireAuthentication is ignored here. Mirror, by default, disconnects unauthenticated
        /// connections that send the message.
        /// </summary>
        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            handlers[typeof(T)] = (conn, message) => handler(conn, (T)message);
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity.netId == 0)
                identity.netId = nextNetId++;
            identity.isServer = true;
            spawned.Add(identity);
        }

        /// <summary>
        /// Always returns true in this stub. Mirror returns false when the object has no
        /// NetworkIdentity or the connection already has a player.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            identity.isLocalPlayer = conn == NetworkClient.connection;
            conn.owned.Add(identity);
            Spawn(player);
            return true;
        }

        public static void SetClientReady(NetworkConnectionToClient conn)
        {
            conn.isReady = true;
        }

        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (NetworkIdentity identity in conn.owned)
                UnityEngine.Object.Destroy(identity.gameObject);
            conn.owned.Clear();
        }

        internal static void Handle(NetworkConnectionToClient conn, object message)
        {
            if (handlers.TryGetValue(message.GetType(), out Action<NetworkConnectionToClient, object> handler))
            {
                try
                {
                    handler(conn, message);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            else
            {
                Debug.LogWarning($"NetworkServer: no handler registered for {message.GetType().Name}, from {conn}");
            }
        }

        internal static void DestroySpawned()
        {
            foreach (NetworkIdentity identity in spawned)
                UnityEngine.Object.Destroy(identity.gameObject);
            spawned.Clear();
        }

        internal static void Reset()
        {
            active = false;
            connections.Clear();
            handlers.Clear();
            spawned.Clear();
            Transport.active = null;
            NetworkManager.singleton = null;
        }
    }

    public static class NetworkClient
    {
        static readonly List<object> outbox = new List<object>();

        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
        public static NetworkConnectionToClient connection { get; internal set; }

        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient.Send: not connected");
                return;
            }
            outbox.Add(JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(message)));
        }

        public static void Ready()
        {
            // Calls the server's handler directly instead of sending a ready message, and returns
            // nothing, where Mirror's Ready returns a bool.
            NetworkManager.singleton.OnServerReady(connection);
        }

        public static void AddPlayer()
        {
            NetworkManager.singleton.OnServerAddPlayer(connection);
        }

        internal static void Deliver()
        {
            List<object> messages = outbox.ToList();
            outbox.Clear();
            foreach (object message in messages)
                NetworkServer.Handle(connection, message);
        }

        internal static void Reset()
        {
            active = isConnected = false;
            connection = null;
            outbox.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        bool clientPending;

        public virtual void OnValidate() { }
        public virtual void Start() { }
        public virtual void OnDestroy() { }
        public virtual void ConfigureHeadlessFrameRate() { }
        public virtual void OnApplicationQuit() { }
        public virtual void ServerChangeScene(string newSceneName) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }
        public virtual void OnClientSceneChanged() { }
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerError(NetworkConnectionToClient conn, TransportError error, string reason) { }
        public virtual void OnClientNotReady() { }
        public virtual void OnClientError(TransportError error, string reason) { }
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }

        public virtual void Awake()
        {
            singleton = this;
            Transport.active = GetComponent<Transport>();
        }

        // Connects a client started in this process, then hands the server what it sent.
        public virtual void LateUpdate()
        {
            if (clientPending && NetworkServer.active)
            {
                clientPending = false;
                NetworkConnectionToClient conn = new NetworkConnectionToClient(0);
                NetworkServer.connections[conn.connectionId] = conn;
                NetworkClient.connection = conn;
                NetworkClient.isConnected = true;
                OnServerConnect(conn);
                OnClientConnect();
            }
            NetworkClient.Deliver();
        }

        public virtual void OnServerReady(NetworkConnectionToClient conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            // The copy keeps Instantiate's name. Mirror renames it with its connection id and
            // places it at GetStartPosition.
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
        }

        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
            NetworkServer.connections.Remove(conn.connectionId);
        }

        public virtual void OnClientConnect()
        {
            NetworkClient.Ready();
            NetworkClient.AddPlayer();
        }

        public virtual void OnClientDisconnect()
        {
            NetworkClient.Reset();
        }

        public Transform GetStartPosition()
        {
            // Always null here. Mirror returns one of the registered start positions when any
            // exist.
            return null;
        }

        public void StartServer()
        {
            if (NetworkServer.active)
                return;
            NetworkServer.active = true;
            OnStartServer();
        }

        public void StartClient()
        {
            if (NetworkClient.active)
                return;
            NetworkClient.active = true;
            OnStartClient();
            if (NetworkServer.active)
            {
                clientPending = true;
                return;
            }
            OnClientError(TransportError.Refused, $"could not connect to {networkAddress}: no server is running");
            OnClientDisconnect();
        }

        public void StartHost()
        {
            StartServer();
            OnStartHost();
            StartClient();
        }

        public void StopClient()
        {
            if (!NetworkClient.active)
                return;
            OnStopClient();
            clientPending = false;
            if (NetworkClient.connection != null && NetworkServer.active)
                OnServerDisconnect(NetworkClient.connection);
            OnClientDisconnect();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
                return;
            StopClient();
            OnStopServer();
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToList())
                OnServerDisconnect(conn);
            NetworkServer.DestroySpawned();
            NetworkServer.active = false;
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : Transport
    {
        public ushort port = 7778;
    }
}
