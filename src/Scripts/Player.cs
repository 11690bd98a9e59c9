/*
 * Represents a connected user's networked player object under Mirror. On the local client it
 * registers itself with GameStateInterface and finds the question screen's FlipChartController. It
 * sends rankings, confidence and login data through a Messager on the same GameObject. The server
 * pushes aggregated rankings and the client's IP to the owning client through target RPCs. Clients
 * ask the server through commands to reset, open the next page or upload a question set, and each
 * command locates the server-side object by its spawned name.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using Newtonsoft.Json;

public class Player : NetworkBehaviour
{
    public FlipChartController flipChart;
    /// <summary>
    /// The SyncVar keeps this user in step from the server to clients.
    /// </summary>
    [SyncVar] public User user;

    public User Networkuser
    {
        // The property reads and writes the field directly.
        get { return user; }
        set { user = value; }
    }

    Messager messager;

    public bool inactive = false; 

    void Start()
    {
        // Only the locally owned copy sets up messaging and registers itself as the local player.
        if (!isLocalPlayer)
        {
            return;
        }

        SetupMessager();

        GameStateInterface.instance.localPlayer = this;
    }

    void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        // The question screen may not exist yet, so the lookup is retried each frame, and the
        // empty catch absorbs the failure until GameObject.Find succeeds.
        if (flipChart == null)
        {
            try
            {
                flipChart = GameObject.Find("QuestionScreen").GetComponent<FlipChartController>();
                flipChart.SetupPlayerReference(this);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Runs on the client that owns this player; an inactive player, such as a simulated one, logs
    /// the ranking but leaves its flip chart unchanged.
    /// </summary>
    [TargetRpc]
    public void TargetHandleAggregatedRanking(List<string> newRanking, int page)
    {
        Debug.Log(string.Format("New ranking received for page {0}: {1}", page, newRanking));

        if (!inactive)
        {
            flipChart.SetNewPageOrder(newRanking, page);
        }
    }

    [TargetRpc]
    public void TargetLogIP(string ip)
    {
        Debug.Log("Received IP, updating user:  " + ip);
        // Only this client's copy of user is changed here.
        user.ipAddress = ip;
    }

    void SetupMessager()
    {
        messager = GetComponent<Messager>();
    }

    public void LogRankingMessage(QuestionResponse response)
    {
        // The Messager is fetched lazily, so these calls also work when Start has not set it up.
        if (messager == null)
        {
            SetupMessager();
        }

        messager.SendRanking(response);
    }


    public void LoginUser(User user)
    {
        if (messager == null)
        {
            SetupMessager();
        }

        messager.SendUserLogin(user);
    }

    public void LogConfidenceMessage(ConfidenceResponse response)
    {
        if (messager == null)
        {
            SetupMessager();
        }

        messager.SendConfidence(response.responses, response.user, response.page);
    }

    #region  Server RPCS

    /*
        #######################################################################
        # SERVER RPCS
        #######################################################################
    */

    [Command]
    public void CmdResetServer()
    {
        // Commands execute on the server; this guard logs and returns if that is not the case.
        if (!isServer)
        {
            Debug.Log("Object not on server? ");
            return;
        }

        try
        {
            // The spawned instance is found by its clone name; if it is missing nothing happens,
            // and any exception thrown during the reset is logged as not found.
            GameObject gameStateOB = GameObject.Find("GameStateInterface(Clone)");
            if (gameStateOB != null)
            {
                GameStateInterface gameState = gameStateOB.GetComponent<GameStateInterface>();

                gameState.ResetServer();
            }
        } catch
        {
            Debug.Log("GameStateInterface not found");
        }
    }

    [Command]
    public void CmdOpenNextPage()
    {
        if (!isServer)
        {
            Debug.Log("Object not on server?");
            return;
        }

        try
        {
            GameObject gameStateOB = GameObject.Find("GameStateInterface(Clone)");
            if (gameStateOB != null)
            {
                GameStateInterface gameState = gameStateOB.GetComponent<GameStateInterface>();

                gameState.OpenNextPage();
            }
        }
        catch
        {
            Debug.Log("GameStateInterface not found");
        }
    }


    [Command]
    public void CmdUploadQuestionSet(SessionSettings s)
    {
        if (!isServer)
        {
            Debug.Log("Object not on server? ");
            return;
        }

        try
        {
            DatabaseAccessor dbAccessor = GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>();
            dbAccessor.UploadQuestionSet(s);

            Debug.Log(string.Format("Successfully uploaded question set: {0}", s));
        }
        catch
        {
            // Any exception from the lookup or from the upload lands here, so the success message
            // is logged only after UploadQuestionSet returns.
            Debug.Log(string.Format("database upload failed, settings: {0}", s));
        }
    }
    #endregion
}
