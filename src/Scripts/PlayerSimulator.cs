/*
 * Simulates one participant: it starts a Mirror client, waits until the game state and its local
 * Player exist, then submits randomized rankings page by page at a random rate. Update runs these
 * stages in order: find the game state, then the player, then submit. It quits the application
 * once the time limit passes or every page has been handled. The player is marked inactive, so
 * aggregated rankings sent back do not change its flip chart.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System;
using System.Linq;

public class PlayerSimulator : MonoBehaviour
{
    [Header("Settings")]
    [Range(0, 20)] public float pagesPerMinute = 2;
    public float secondsToQuit = 300;
    public int maxRandomization = 2; 

    [Header("READOUTS")]
    public int numMessagesSubmitted = 0; 
    public float secondsSoFar; 
    public float sendRate; //messages per minute
    public int page = 0;
    public string[] messages;

    float startTime = -1f; 

    [Header("References")]
    public NetworkManager network;
    public FlipChartController flipChart;
    GameStateInterface gameState;
    Player player;
    User user;
    void Start()
    {
        user = new User();
        network.StartClient();
    }

    public static string RandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        // Builds a string of the given length, with each character drawn uniformly from the 36
        // letters and digits.
        return new string(Enumerable.Repeat(chars, length)
            .Select(s => s[UnityEngine.Random.Range(0 ,s.Length)]).ToArray());
    }

    void FindGameState()
    {
        Debug.Log("Searching For GameState"); 
        GameObject gameStateOB = GameObject.Find("GameStateInterface(Clone)");
        if (gameStateOB != null)
        {
            gameState = gameStateOB.GetComponent<GameStateInterface>();
            Debug.Log("Found GameState");
        }
    }

    void FindPlayer()
    {
        Debug.Log("Searching For Player");
        Player[] allPlayers = FindObjectsOfType<Player>();
        foreach(Player p in allPlayers)
        {
            if (p.isLocalPlayer)
            {
                // GameStateInterface.instance.localPlayer is set by the local Player's Start, so
                // this path relies on that having run first.
                user.AssignUniqueID();
                
                user.username = RandomString(8) ?? "";
                GameStateInterface.instance.localPlayer.Networkuser = user;
                flipChart.gameObject.SetActive(true); 
                flipChart.Init();
                flipChart.LoadStart(); 


                player = p;
                player.Networkuser = user;
                // Being inactive makes the player ignore aggregated rankings pushed by the server.
                player.inactive = true;
                Debug.Log("Found Player");
            }
        }
    }

    void SubmitData()
    {
        // Pages whose round entry is negative are skipped without sending, but page still
        // advances.
        if(gameState.pageRounds[page] >= 0)
        {
            // All three rankings are drawn independently from the page's answer choices with the
            // same randomization limit.
            List<string> initialRanking = flipChart.RandomizeOrder(gameState.pageSettings[page].objects, maxRandomization);
            List<string> finalRanking = flipChart.RandomizeOrder(gameState.pageSettings[page].objects, maxRandomization)
                ;
            List<string> previousRoundRanking = flipChart.RandomizeOrder(gameState.pageSettings[page].objects, maxRandomization);
            QuestionResponse response = new QuestionResponse(page, player.user, finalRanking, initialRanking, previousRoundRanking, new List<string>(), 3);
            player.LogRankingMessage(response);
            numMessagesSubmitted++;
        }
        page++; 
    }

    void Update()
    {
        if(gameState == null)
        {
            FindGameState();
            return;
        }
        if(player == null)
        {
            FindPlayer();
            return;
        }
        // Time.time counts from application start, not from startTime, so the quit limit includes
        // the time spent connecting.
        if(Time.time > secondsToQuit || page >= gameState.pageRounds.Count)
        {
            Debug.Log("Quitting App"); 
            Application.Quit();
            return;
        }
        
        //move on when appropriate
        if(UnityEngine.Random.Range(0f,1f) < Time.deltaTime * pagesPerMinute/60)
        {
            // Reached with a per-frame chance of deltaTime × pagesPerMinute / 60, which averages
            // pagesPerMinute submissions a minute: at 2 per minute and 60 fps, each frame has
            // about a 1 in 1800 chance, roughly one page every 30 seconds.
            SubmitData();
        }
        if(startTime == -1f)
        {
            startTime = Time.time;
        }
        secondsSoFar = Time.time - startTime;
        // Readout of messages per minute since startTime, which is set on the first frame that
        // reaches this point.
        sendRate = numMessagesSubmitted/secondsSoFar*60;
    }
}
