/*
 * Draws an immediate-mode GUI for starting and stopping a Mirror network session through the
 * NetworkManager on the same GameObject. Each OnGUI pass shows start buttons while there is
 * neither a client connection nor an active server, and status labels otherwise. It then always
 * offers whichever stop button fits the current mode. Host and server-only options are withheld in
 * WebGL builds.
 */
using Mirror;
using UnityEngine;

public class NetworkHUD : NetworkManagerHUD
{
    NetworkManager manager;

    void Awake()
    {
        // Every button handler uses this cached manager, so a NetworkManager must share this
        // GameObject.
        manager = GetComponent<NetworkManager>();
    }

    void OnGUI()
    {
        // OnGUI can run several times per frame, so the buttons are rebuilt from live network
        // state on each pass rather than stored.
        if (!NetworkClient.isConnected && !NetworkServer.active)
            StartButtons();
        else
            StatusLabels();

        StopButtons();
    }

    void StartButtons()
    {
        // A client that is active but not yet connected is mid-attempt, and the else branch shows
        // it with a cancel button.
        if (!NetworkClient.active)
        {
            // Server + Client
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                if (GUILayout.Button("Host (Server + Client)"))
                    manager.StartHost();
            }

            // Client + IP
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Client"))
                manager.StartClient();
            // The text field writes straight into networkAddress on each pass, so the next Client
            // click uses whatever was typed.
            manager.networkAddress = GUILayout.TextField(manager.networkAddress);
            GUILayout.EndHorizontal();

            // Server Only
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                // cant be a server in webgl build
                GUILayout.Box("(  WebGL cannot be server  )");
            }
            else
            {
                if (GUILayout.Button("Server Only")) manager.StartServer();
            }
        }
        else
        {
            // Connecting
            GUILayout.Label($"Connecting to {manager.networkAddress}..");
            if (GUILayout.Button("Cancel Connection Attempt"))
            {
                manager.StopClient();
            }
        }
    }

    void StatusLabels()
    {
        // host mode
        if (NetworkServer.active && NetworkClient.active)
        {
            GUILayout.Label($"<b>Host</b>: running via {Transport.active}");
        }
        // server only
        else if (NetworkServer.active)
        {
            GUILayout.Label($"<b>Server</b>: running via {Transport.active}");
        }
        // client only
        else if (NetworkClient.isConnected)
        {
            GUILayout.Label($"<b>Client</b>: connected to {manager.networkAddress} via {Transport.active}");
        }
    }

    /// <summary>
    /// Draws at most one stop button, for the mode that is running; when nothing runs, none is
    /// drawn.
    /// </summary>
    void StopButtons()
    {
        // stop host if host mode
        if (NetworkServer.active && NetworkClient.isConnected)
        {
            if (GUILayout.Button("Stop Host")) manager.StopHost();
        }
        // stop client if client-only
        else if (NetworkClient.isConnected)
        {
            if (GUILayout.Button("Stop Client")) manager.StopClient();
        }
        // stop server if server-only
        else if (NetworkServer.active)
        {
            if (GUILayout.Button("Stop Server")) manager.StopServer();
        }
    }
}
