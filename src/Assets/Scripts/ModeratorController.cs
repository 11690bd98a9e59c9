/*
 * Shows a moderator view of a running session. It starts a network client and creates an observer
 * user. Each frame it waits until the GameStateInterface clone and the local Player both exist. It
 * then mirrors the game state's pages into a list of QuestionDetailViewController rows and writes
 * a session header. The reset, upload and next-page buttons forward to Player commands and only
 * log a message while the player is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using TMPro;

// Displays the current time and a reset button. Interfaces with GameStateInterface.
public class ModeratorController : MonoBehaviour
{
    [Header("Object References")]
    public List<Question> questions;

    [Header("In Game References")]
    public GameStateInterface gameState;
    public DatabaseAccessor database;
    public Player player;
    [SerializeField]
    User user;
    public NewNetworkManager network;
    public Transform listContentParent;
    public GameObject questionDetailViewPrefab;

    public TMP_Text subheader;

    [SerializeField]
    List<QuestionDetailViewController> listElements;

    Animator animator;

    // Start is called before the first frame update
    // Connect as client, initialize moderator user.
    void Start()
    {
        network.StartClient();
        listElements = new List<QuestionDetailViewController>();

        user = new User();
        // Passes null where the title screen passes the network manager.
        user.AssignUniqueID(null);
        user.username = "moderator-observer";

        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    // Find GameState if possible, then find player if possible. Otherwise feed new values.
    void Update()
    {
        if (gameState == null)
        {
            // Returns early, so the player lookup only starts once a game state has been found.
            TryFindGameState();
            return;
        }
        else
        {
            if (player == null)
            {
                try
                {
                    // First throws while no local player exists; the catch logs the failure and
                    // the lookup repeats next frame.
                    player = FindObjectsOfType<Player>().Where(element => element.isLocalPlayer).First();
                }
                catch
                {
                    Debug.Log("Player not found");
                }
            }
            else
            {
                MaybeUpdateDisplay();
            }
        }
    }

    public void TryFindGameState()
    {
        GameObject instantiableGameState = GameObject.Find("GameStateInterface(Clone)");

        if (instantiableGameState != null)
        {
            gameState = instantiableGameState.GetComponent<GameStateInterface>();
        }
    }

    // If the number of questions outputted by GameState doesn't match the number of displayelements, fix it.
    // Update non-socket based variables.
    void MaybeUpdateDisplay()
    {
        // Surplus rows are collected from the end downward, so removing them in that order keeps
        // the remaining indices valid. Example: 5 rows and 3 pages remove index 4, then index 3.
        List<int> destroyIndices = new List<int>();
        for (int i = listElements.Count; i > gameState.pageSettings.Count; i--)
        {
            destroyIndices.Add(i - 1);
        }

        foreach (int destroyIndex in destroyIndices)
        {
            Destroy(listElements[destroyIndex].gameObject);
            listElements.RemoveAt(destroyIndex);
        }

        for (int i = 0; i < gameState.pageSettings.Count; i++)
        {
            if (listElements.Count <= i)
            {
                QuestionDetailViewController element = Instantiate(questionDetailViewPrefab, listContentParent).GetComponent<QuestionDetailViewController>();
                listElements.Add(element);
            }

            // The question ID and round are shown 1-based. The last argument is true for every
            // page up to and including activePageID.
            listElements[i].SetQuestionDetails(gameState.pageSettings[i].text, gameState.pageQuestionIDs[i] + 1, gameState.pageRounds[i] + 1, i + 1, gameState.responsesReceivedToPage[i], gameState.activePageID >= i, gameState.pageSettings[i]);
        }

        int numSecondsSinceStart = 0;

        if (gameState.sessionID.Length > 0)
        {
            // The session ID is parsed as a file-time value. File times count 100-nanosecond
            // ticks, so dividing the difference by TicksPerSecond gives whole seconds. An empty ID
            // leaves the value at 0.
            numSecondsSinceStart = (int)((System.DateTime.Now.ToFileTimeUtc() - long.Parse(gameState.sessionID)) / TimeSpan.TicksPerSecond);
        }

        // Shows only the last four characters of the session ID, or all of it if shorter, and
        // numUsers less one.
        subheader.text = String.Format("Session {0} | Seconds Online: {1} | Users Online: {2}", gameState.sessionID.Substring(Math.Max(0, gameState.sessionID.Length - 4)), numSecondsSinceStart, gameState.numUsers - 1);
    }

    // Reset button calls this. Prompts player to reset questions completed.
    public void ResetServer()
    {
        if (gameState == null || player == null)
        {
            Debug.Log("Gamestate not present; cannot reset server");
            return;
        }

        Debug.Log("Asking for server reset...");
        player.CmdResetServer();
    }

    public void UploadQuestionSet(SessionSettings s)
    {
        // Unlike the other commands, this one only needs the player, not the game state.
        if (player == null)
        {
            Debug.Log("PLAYER NOT FOUND");
            return;
        }

        Debug.Log("Uploading Question set...");
        player.CmdUploadQuestionSet(s);
    }

    public void OpenNextPage()
    {
        if (gameState == null || player == null)
        {
            Debug.Log("Gamestate not present; cannot open next page");
            return;
        }
        Debug.Log("Asking for server to open next page...");
        player.CmdOpenNextPage();
    }

    public void SwitchView()
    {
        // Flips the animator flag each time it is called.
        animator.SetBool("MaximizeQuestions", !animator.GetBool("MaximizeQuestions"));
    }
}
