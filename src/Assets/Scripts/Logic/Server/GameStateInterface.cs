/*
 * Runs the server side of a multi-page ranking session and replicates its state to clients through
 * Mirror SyncVars and SyncLists. SetQuestionQueue has to run first. It lays out per-page settings,
 * question IDs and round numbers, and gives each page two flat float counters of N*N cells,
 * indexed by rank * N + item. Each submitted response goes through AddResponse, which adds
 * weighted rank votes to the received counter, queues a request for the next page, bumps the
 * page's response count and recomputes that page's consensus order. Update drains the request
 * queue: for each player it builds a ranking, shuffled when the page has no rounds and otherwise
 * sampled from the counters of the earlier page with the same question, then sends it and records
 * it as shown. A 100-frame tick saves to the database and advances the active page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Debug = UnityEngine.Debug;


public class GameStateInterface : NetworkBehaviour {
    /// <summary>
    /// Singleton assigned in Start on both server and clients; whichever instance starts last is
    /// the one kept.
    /// </summary>
    public static GameStateInterface instance;
    
    /// <summary>
    /// StartServer regenerates this from the current time as a Windows file time, so each start or
    /// reset gets a new value, which tags database uploads.
    /// </summary>
    [SyncVar] public string sessionID;
    
    public PageQueue pageQueue;

    public Question question;
    [SyncVar] public bool showPoints;
    /// <summary>
    /// Copied from the session's responsesPerRound; IsNextPageReady compares the response count of
    /// the next page's earlier instance against it.
    /// </summary>
    [SyncVar] public int minResponsesToNextRound;
    [SyncVar] public int numPages;
    /// <summary>
    /// Index of the open page. Only OpenNextPage increments it, and HandleAggregationRequests
    /// passes it to the queue when choosing which requests can be served.
    /// </summary>
    [SyncVar] public int activePageID;
    [SyncVar] public int maxTime = 45;
    [SyncVar] public int numUsers;

    /// <summary>
    /// One entry per page in queue order. Every per-page list below uses the same page index, and
    /// the object count N of an entry sets the size of that page's counters.
    /// </summary>
    public readonly SyncList<QuestionSettings> pageSettings = new SyncList<QuestionSettings>();
    public readonly SyncList<int>           pageRounds          = new SyncList<int>();
    public readonly SyncList<string>        pageTexts           = new SyncList<string>();
    /// <summary>
    /// Maps each page to the index of its question among the distinct questions of the queue, so
    /// pages repeating a question share an ID and FindLastInstanceOfQuestion can link them.
    /// </summary>
    public readonly SyncList<int>           pageQuestionIDs     = new SyncList<int>();
    /// <summary>
    /// Consensus order of each page. It is seeded with the page's object list and replaced by
    /// RecalculateQuestionRankings after every response to that page.
    /// </summary>
    public          readonly   SyncList<List<string>>              pageRankings        = new SyncList<List<string>>();
    /// <summary>
    /// Responses counted per page; GetNumResponsesToPage reads it through
    /// FindLastInstanceOfQuestion, so a page's readiness depends on the count of the earlier page
    /// with the same question.
    /// </summary>
    public readonly SyncList<int>           responsesReceivedToPage           = new SyncList<int>();
    /// <summary>
    /// Per page, weighted votes for where responders placed each item: N*N cells laid out
    /// rank-major as rank * N + objectID.
    /// </summary>
    public readonly SyncList<float[]>       receivedRankCounter = new SyncList<float[]>();
    /// <summary>
    /// Same layout as receivedRankCounter, counting how often each item was shown at each rank in
    /// rankings sent to players.
    /// </summary>
    public readonly SyncList<float[]>       shownRankCounter    = new SyncList<float[]>();
    /// <summary>
    /// Holds requests for a player's next-page ranking until HandleAggregationRequests can serve
    /// them; its hasNewUpdates flag decides whether Update processes it at all.
    /// </summary>
    private AggregationRequestQueue aggregationQueue = new AggregationRequestQueue();
    /// <summary>
    /// Every accepted response in arrival order; filtered by page and user to find past
    /// submissions, and uploaded in full on each save.
    /// </summary>
    private List<QuestionResponse>                 questionResponses   = new List<QuestionResponse>();
    private List<ConfidenceResponse> confidenceResponses = new List<ConfidenceResponse>();
    /// <summary>
    /// One entry per ranking shown to a player, each holding snapshots of both counters at that
    /// moment.
    /// </summary>
    public List<AggregationLogEntry> aggregationLog = new List<AggregationLogEntry>();

    [SyncVar] public SessionSettings sessionSettings;


    // Parameters for weighting
    private float[] itemRankFrequency;
    /// <summary>
    /// Together with itemRankFrequency above, overwritten by GetSelectionProbabilities on each
    /// call, holding only the values from the most recent computation.
    /// </summary>
    private float[] shownRankFrequency;

    /// <summary>
    /// Rebuilt every server frame from FindObjectsOfType, and again for each request in
    /// HandleAggregationRequests from the objects the connections own.
    /// </summary>
    private List<Player> players;

    public Player      localPlayer;
    private DatabaseAccessor database;

    /// <summary>
    /// Set whenever a response or confidence arrives. Update only acts on it on frames whose count
    /// is a multiple of 100, so several changes collapse into one upload.
    /// </summary>
    private bool saveNextFrame = false;

    /// <summary>
    /// The server sets up its session before publishing the singleton, so code reading instance on
    /// the server finds a session ID and database already set.
    /// </summary>
    public void Start() {
        if (isServer) {
            StartServer();
        }

        instance = this;
    }

    /// <summary>
    /// Finds the database component by the name of its spawned object, so the DatabaseAccessor
    /// prefab must already be instantiated when the server starts. Its current question becomes the
    /// initial question.
    /// </summary>
    private void StartServer() {
        Debug.Log("Starting server.");

        sessionID = DateTime.Now.ToFileTimeUtc().ToString();

        database = GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>();
        question = database.currentQuestion;
    }

    /// <summary>
    /// Server-only. Starts a new session ID and re-reads the database reference, asks the database
    /// for the question set and result reference, then drops pending aggregation requests. Per-page
    /// lists and stored responses are only rebuilt when SetQuestionQueue runs again.
    /// </summary>
    public async void ResetServer() {
        if (!isServer) {
            return;
        }

        Debug.Log("Resetting Server");

        StartServer();
        Debug.Log("Updating Question Set");

        database.GetQuestionSet();
        database.UpdateResultIDReference();

        Debug.Log("Clearing Aggregation Queue");
        aggregationQueue.Clear();
    }


    /// <summary>
    /// Server-only per-frame work. Aggregation requests are served only while hasNewUpdates is set.
    /// The 100-frame tick sets it again, so pending requests get another pass at least that often
    /// even if nothing new arrives.
    /// </summary>
    private void Update() {
        if (isServer) {
            UpdateNumUsers();
            UpdatePlayerList();
            
            MaybeHandleAggregationRequests();

            // Periodic tick: writes a pending save, logs a heartbeat, forces an aggregation pass
            // on the next frame, and rechecks page readiness for cases where no new response
            // triggered it.
            if (Time.frameCount % 100 == 0) {
                if (saveNextFrame) {
                    SaveGameStateInDatabase();
                    saveNextFrame = false;
                    Debug.Log("Saved Data to Database.");
                }

                Debug.Log($"GameStateInterface is working, {(int) Time.fixedTime} seconds in, {Time.frameCount} frames");
                aggregationQueue.hasNewUpdates = true;
                MaybeEnableNextPage();
            }
        }
    }

    /// <summary>
    /// Counts non-null entries among the server's client connections; as a SyncVar the total is
    /// replicated to clients.
    /// </summary>
    private void UpdateNumUsers() {
        int count = 0;
        foreach (NetworkConnectionToClient networkConnectionToClient in NetworkServer.connections.Values) {
            if (networkConnectionToClient != null) {
                count++;
            }
        }

        numUsers = count;
    }

    private void UpdatePlayerList() {
        players = FindObjectsOfType<Player>().ToList();
    }


    public void SetQuestion(Question q) {
        if (!isServer) {
            return;
        }

        Debug.Log("Server now setting question");
        this.question = q;
        return;
    }

    /// <summary>
    /// Number of objects configured for the page; indexing pageSettings means the page must lie
    /// within the queue.
    /// </summary>
    public int GetDefaultPageFlips(int pageID) {
        return pageSettings[pageID].objects.Count;
    }

    /// <summary>
    /// Server-only setup that rebuilds all per-page state from a queue and resets responses,
    /// confidences and the log. It must run before responses arrive, because AddResponse rejects
    /// pages at or beyond receivedRankCounter.Count.
    /// </summary>
    public void SetQuestionQueue(PageQueue qQueue) {
        if (!isServer) {
            return;
        }

        Debug.Log("SetQuestionQueue: now running");
        pageQueue        = qQueue;
        sessionSettings  = qQueue.settings;
        question         = pageQueue.questions[0];
        showPoints       = question.settings.showPoints;
        minResponsesToNextRound = sessionSettings.responsesPerRound;
        numPages         = pageQueue.questions.Count;
        activePageID     = 0;
        pageSettings.Clear();
        foreach (var q in qQueue.questions) {
            pageSettings.Add(q.settings);
        }

        pageQuestionIDs.Clear();
        List<Question> uniqueQuestions = new List<Question>();
        foreach (var q in qQueue.questions) {
            // Questions are matched with Contains and ==, so repeated pages share an ID only when
            // these checks treat their Question objects as equal; a queue [A, B, A] gives IDs [0,
            // 1, 0].
            if (!uniqueQuestions.Contains(q)) {
                uniqueQuestions.Add(q);
            }

            pageQuestionIDs.Add(uniqueQuestions.FindIndex(o => o == q));
        }

        pageRankings.Clear();
        for (int i = 0; i < numPages; i++) {
            pageRankings.Add(qQueue.questions[i].settings.objects);
        }

        pageRounds.Clear();
        for (int i = 0; i < numPages; i++) {
            pageRounds.Add(qQueue.rounds[i]);
        }

        responsesReceivedToPage.Clear();
        for (int i = 0; i < numPages; i++) {
            responsesReceivedToPage.Add(0);
        }


        receivedRankCounter.Clear();
        shownRankCounter.Clear();
        for (int i = 0; i < numPages; i++) {
            // Both counters start at zero with one cell per (rank, item) pair; a page with 4
            // objects gets 16 cells each.
            receivedRankCounter.Add(new float[pageSettings[i].objects.Count * pageSettings[i].objects.Count]);
            shownRankCounter.Add(new float[pageSettings[i].objects.Count * pageSettings[i].objects.Count]);
        }

        questionResponses.Clear();
        confidenceResponses.Clear();
        aggregationLog.Clear();
    }

    /// <summary>
    /// True for the last page and beyond. MaybeEnableNextPage checks it first, which keeps
    /// activePageID + 1 in range for IsNextPageReady.
    /// </summary>
    public bool IsFinished(int pageID) {
        if (pageID >= numPages - 1) {
            return true;
        }

        return false;
    }

    private bool IsNextPageReady() {
        // The next page opens immediately when its round number is 0 or less; otherwise it waits
        // until the earlier instance of its question has minResponsesToNextRound responses.
        if (pageRounds[activePageID+1] <= 0 || GetNumResponsesToPage(activePageID+1) >= minResponsesToNextRound) {
            Debug.Log("IsNextPageReady: next page is ready.");
            return true;
        }

        return false;
    }


    private void SaveGameStateInDatabase() {
        Debug.Log("Saving GameState in Database");
        // Sends a copy of the response list, with the confidence list and log as they are, tagged
        // with the session ID.
        database.UploadGameState(questionResponses.ToList(), confidenceResponses, aggregationLog, sessionID);
    }

    /// <summary>
    /// Kept in memory only until the next periodic save; no page or user validation happens here.
    /// </summary>
    public void AddConfidence(ConfidenceResponse confidence) {
        confidenceResponses.Add(confidence);
        saveNextFrame = true;
    }

    /// <summary>
    /// N is recovered as the square root of the counter length, since each counter holds N*N cells.
    /// Example: N = 4, rank 2, object 1 gives 2 * 4 + 1 = 9.
    /// </summary>
    public int GetCounterIndexFromRank(int page, int rank, int objectID) {
        int N = (int) Mathf.Sqrt(receivedRankCounter[page].Length);

        return rank * N + objectID;
    }

    /// <summary>
    /// Finds the item's position in the page's object list; when the item is not there it logs the
    /// details and returns -1.
    /// </summary>
    private int GetCounterIndexFromString(string item, int rank, int page) {
        int objectID = pageSettings[page].objects.FindIndex(o => o == item);
        if (objectID >= 0 & objectID < receivedRankCounter[page].Length) {
            return GetCounterIndexFromRank(page, rank, objectID);
        }
        else {
            Debug.LogError(
                $"Index not found... Item:  {item}, original index: {objectID}, rank: {rank}, page: {page}");
            return -1;
        }
    }


    /// <summary>
    /// Returns the (new, old) weights that ApplyConviction gives to the ends of an item's path.
    /// Each pair sums to 1, so this split never changes the total an item contributes. The first
    /// matching case wins, so a moved item gets 0.8/0.2 even when all moves are spent.
    /// </summary>
    public (float, float) GetEndpointConvictionWeights(QuestionResponse response, string item,
        float[] changeInRankCounts) {
        float newIndexWeight, oldIndexWeight;
        if (response.itemsMoved.Contains(item)) {
            //if the item is one the user moved, we know where they were, so prioritize that over the new guess.
            newIndexWeight = 0.8f;
            oldIndexWeight = 0.2f;
        }
        else if (response.totalMovesAllotted == response.itemsMoved.Count) {
            //if all moves are exhausted, we know the new index but not the old. Still prioritize new, but more "respectful"
            newIndexWeight = 0.4f;
            oldIndexWeight = 0.6f;
        }
        else {
            //if moves remain, default to saying the item went one further, because that refects the new prior on why it isn't being moved.
            newIndexWeight = 0.6f;
            oldIndexWeight = 0.4f;
        }

        return (newIndexWeight, oldIndexWeight);
    }

    /// <summary>
    /// Scales the total vote one item adds in UpdateQuestionResponseCountV2, where oldIndex comes
    /// from the previous round's list and challengeIndex from the list the user started with. The
    /// checks run in order, so 1.2 takes precedence. Example: challenge at 5, old 2, new 5 gives
    /// distance 3 &gt; 1 with the item kept at the challenge spot, so 0.8.
    /// </summary>
    public float GetConvictionMultiplier(QuestionResponse response, string item, int oldIndex, int newIndex,
        int challengeIndex) {

        //If the user moves an item that they swapped (they allow it, but it's seen as more valuable), update it more strongly.
        if (response.itemsMoved.Contains(item) && oldIndex == newIndex) {
            return 1.2f;
        }

        // update less strongly if the user kept an item where the challenge moved it more than one place.
        if (Mathf.Abs(challengeIndex-oldIndex)> 1 && challengeIndex == newIndex) {
            return 0.8f;
        }

        return 1.0f;
    }


    /// <summary>
    /// First scoring method. On pages with round 0, each item adds 1 at its final rank, so one
    /// response adds N in total. Later rounds split 1 between the final rank and the previous-round
    /// rank by fixed weights. Changes build up in a local array, which is stored in
    /// response.convictions and then added to the page counter. An out-of-range index caught below
    /// skips both steps, so the shared counter never takes a partly scored response.
    /// </summary>
    public void UpdateQuestionResponseCount(QuestionResponse response) {
        Debug.Log("UpdateQuestionResponseCount: server working");

        float[] changeInRankCounts = new float[receivedRankCounter[response.page].Length];
        // A length mismatch is only logged; scoring still runs over whatever items the final list
        // holds.
        if (pageSettings[response.page].objects.Count != response.finalList.Count) {
            Debug.LogError(String.Format(
                "Response length doesn't match expectations: expected {0}, received: {1}. \n Received List: {2},  \n Object List: {3}",
                pageSettings[response.page].objects.Count, response.finalList.Count,
                DebugLogUtils.ListToItemizedString(response.finalList),
                DebugLogUtils.ListToItemizedString(pageSettings[response.page].objects)));
        }


        Debug.Log("UpdateQuestionResponseCount: server working 2");
        try {
            for (int rank = 0; rank < response.finalList.Count; rank++) {
                string item = response.finalList[rank];
                int objectID = pageSettings[response.page].objects.FindIndex(o => o == item);
                if (objectID >= 0 & objectID < receivedRankCounter[response.page].Length) {
                    int currentElementLocation = GetCounterIndexFromRank(response.page, rank, objectID);
                    // Round 0 has no previous-round list to compare against, so the final rank
                    // receives the full vote.
                    if (pageRounds[response.page] == 0) {
                        changeInRankCounts[currentElementLocation] += 1;
                    }
                    else {
                        int oldIndex = response.previousRoundList.FindIndex(o => o == item);
                        int previousLocation = GetCounterIndexFromRank(response.page, oldIndex, objectID);

                        if (response.itemsMoved.Contains(item)) {
                            //if the item is one the user moved, we know where they were, so prioritize that over the new guess.
                            changeInRankCounts[currentElementLocation] += 0.8f;
                            changeInRankCounts[previousLocation] += 0.2f;
                        }
                        else if (response.totalMovesAllotted == response.itemsMoved.Count) {
                            //if all moves are exhausted, we know the new index but not the old. Still prioritize new, but more "respectful"
                            changeInRankCounts[currentElementLocation] += 0.4f;
                            changeInRankCounts[previousLocation] += 0.6f;
                        }
                        else {
                            //if moves remain, default to saying the item went one further, because that refects the new prior on why it isn't being moved.
                            changeInRankCounts[currentElementLocation] += 0.6f;
                            changeInRankCounts[previousLocation] += 0.4f;
                        }
                    }
                }
            }

            response.convictions = changeInRankCounts;

            for (int i = 0; i < receivedRankCounter[response.page].Length; i++) {
                receivedRankCounter[response.page][i] += changeInRankCounts[i];
            }
        }
        catch (IndexOutOfRangeException e) {
            Debug.LogError(
                $"------\nERROR: Index Out of Range.\n User={response.user}, Page={response.page},\n Expected response of length:{receivedRankCounter[response.page].Length}, received final rank of length: {response.finalList.Count}. \n Final list: {DebugLogUtils.ListToItemizedString(response.finalList)}\n------\n");
        }
    }


    /// <summary>
    /// Spreads convictionWeight over every rank from oldIndex to newIndex inclusive. Each rank's
    /// share is interpolated linearly from oldIndexWeight at the start to newIndexWeight at the
    /// end, then scaled so the shares sum to convictionWeight. Example: old 1, new 3, weights 0.4
    /// and 0.6, conviction 1. The raw values are 0.4, 0.5 and 0.6, which sum to 1.5, so ranks 1, 2
    /// and 3 gain 0.267, 0.333 and 0.4. The passed array is modified and returned.
    /// </summary>
    private float[] ApplyConviction(int page, int itemID, int oldIndex, float oldIndexWeight, int newIndex,
        float newIndexWeight, float[] changeInRankCounts, float convictionWeight) {
        /*
        We take a point p= sum CI, CI = Lerp(a, b, I. InverseLerp(A, B, i), where a is the weight at path start, b at path finish, A is the inital index, B is the final index.
        Then convict at each i by the same as cI/S*W, where S is the sum of all weights we added to the pool.
        */

        float counter = 0;

        // UpdateQuestionResponseCountV2 only calls this when the ranks differ, so direction is +1
        // or -1 and both loops stop just past newIndex.
        int direction = (int) Mathf.Sign(newIndex - oldIndex);

        for (int i = oldIndex; i != newIndex + direction; i += direction) {
            counter += Mathf.Lerp(oldIndexWeight, newIndexWeight, Mathf.InverseLerp(oldIndex, newIndex, i));
        }

        // The second pass divides each raw value by the first pass's total, which is what makes
        // the added amounts sum to convictionWeight.
        for (int i = oldIndex; i != newIndex + direction; i += direction) {
            int counterPos = GetCounterIndexFromRank(page, i, itemID);
            changeInRankCounts[counterPos] +=
                Mathf.Lerp(oldIndexWeight, newIndexWeight, Mathf.InverseLerp(oldIndex, newIndex, i)) / counter *
                convictionWeight;
        }

        return changeInRankCounts;
    }

    /// <summary>
    /// Second scoring method. Round-0 pages score as in the first method. In later rounds an item
    /// left at its previous rank adds the full conviction multiplier there. A moved item has that
    /// multiplier spread along every rank between its old and new position, with endpoint weights
    /// from GetEndpointConvictionWeights. The local accumulation and exception handling match the
    /// first method.
    /// </summary>
    public void UpdateQuestionResponseCountV2(QuestionResponse response) {
        Debug.Log("UpdateQuestionResponseCount: server working");

        float[] changeInRankCounts = new float[receivedRankCounter[response.page].Length];
        if (pageSettings[response.page].objects.Count != response.finalList.Count) {
            Debug.LogError(String.Format(
                "Response length doesn't match expectations: expected {0}, received: {1}. \n Received List: {2},  \n Object List: {3}",
                pageSettings[response.page].objects.Count, response.finalList.Count,
                DebugLogUtils.ListToItemizedString(response.finalList),
                DebugLogUtils.ListToItemizedString(pageSettings[response.page].objects)));
        }


        Debug.Log("UpdateQuestionResponseCount: server working 2");
        try {
            for (int rank = 0; rank < response.finalList.Count; rank++) {
                string item = response.finalList[rank];
                int objectID = pageSettings[response.page].objects.FindIndex(o => o == item);
                if (objectID >= 0 & objectID < receivedRankCounter[response.page].Length) {
                    int currentElementLocation = GetCounterIndexFromRank(response.page, rank, objectID);
                    if (pageRounds[response.page] == 0) {
                        changeInRankCounts[currentElementLocation] += 1;
                    }
                    else {
                        int oldRank = response.previousRoundList.FindIndex(o => o == item);

                        float convictionWeight = GetConvictionMultiplier(response, item, oldRank, rank,
                            response.initialList.FindIndex(o => o == item));

                        if (oldRank == rank) {
                            //if user didn't change the placement, they are confident that it's right.
                            changeInRankCounts[currentElementLocation] += 1 * convictionWeight;
                        }
                        else {
                            var (newIndexWeight, oldIndexWeight) =
                                GetEndpointConvictionWeights(response, item, changeInRankCounts);

                            // Update the item in all places it was considered to be while they were changing it, up to and including the new index
                            changeInRankCounts = ApplyConviction(response.page, objectID, oldRank, oldIndexWeight, rank,
                                newIndexWeight, changeInRankCounts, convictionWeight);
                        }
                    }
                }
            }

            response.convictions = changeInRankCounts;

            for (int i = 0; i < receivedRankCounter[response.page].Length; i++) {
                receivedRankCounter[response.page][i] += changeInRankCounts[i];
            }
        }
        catch (IndexOutOfRangeException e) {
            Debug.LogError(
                $"------\nERROR: Index Out of Range.\n User={response.user}, Page={response.page},\n Expected response of length:{receivedRankCounter[response.page].Length}, received final rank of length: {response.finalList.Count}. \n Final list: {DebugLogUtils.ListToItemizedString(response.finalList)}\n------\n");
        }
    }

    /// <summary>
    /// Entry point for a submitted response. Scoring runs before the next-page request is queued.
    /// The page counter is incremented before RecalculateQuestionRankings, because that call may
    /// open the next page and its readiness check needs to include this response.
    /// </summary>
    public void AddResponse(QuestionResponse response, NetworkConnection con) {
        // Rejects null responses and pages outside both the queue and the counters; the log uses
        // ?. so a null response still prints.
        if (response == null || response.page < 0 || response.page >= numPages ||
            response.page >= receivedRankCounter.Count) {
            Debug.LogWarning($"AddResponse: response for unknown page ignored. Page: {response?.page}, pages: {numPages}");
            return;
        }

        response.timeReceivedByServer = DateTime.Now.ToFileTimeUtc();
        questionResponses.Add(response);

        // The session setting picks which of the two scoring methods updates the received counter.
        if (!sessionSettings.convictionV2) {
            UpdateQuestionResponseCount(response);
        }
        else {
            UpdateQuestionResponseCountV2(response);
        }

        RequestNewRoundRanking(response, con);

        IncrementPageResponseCounter(response);
        RecalculateQuestionRankings(response);
        saveNextFrame = true;
    }


    /// <summary>
    /// Asks for the ranking of the page after the one answered, tied to the responding user and the
    /// connection the ranking is sent back on.
    /// </summary>
    public void RequestNewRoundRanking(QuestionResponse response, NetworkConnection con) {
        aggregationQueue.AddRequestToQueue(new AggregationRequest(response.user, response.page + 1, con));
    }

    public void MaybeHandleAggregationRequests() {
        if (aggregationQueue.hasNewUpdates) {
            HandleAggregationRequests();
        }
    }

    /// <summary>
    /// For each request the queue releases for the active page, this finds the player on the
    /// requesting connection, builds the ranking, sends it to that client with a TargetRpc, records
    /// it as shown, and marks the request resolved with it.
    /// </summary>
    private void HandleAggregationRequests() {
        if (!isServer) {
            Debug.LogError("HandleAggregationRequests called on client, not server");
            return;
        }

        List<AggregationRequest> availableRequests = aggregationQueue.GetAvailableRequests(activePageID);
        Debug.Log($"Trying to resolve: {availableRequests.Count} requests");

        foreach (AggregationRequest r in availableRequests) {
            try {
                // Takes the Player component of the first object each connection owns; the target
                // is the player whose network identity the request's connection owns.
                players = new List<Player>();

                foreach (NetworkConnection networkConnection in NetworkServer.connections.Values) {
                    if (networkConnection != null && networkConnection.owned.Count > 0) {
                        players.Add(networkConnection.owned
                            .First().GetComponent<Player>());
                    }
                }

                var targetPlayer =
                    players.Find(o => r.con.owned.Contains(o.netIdentity));

                if (targetPlayer == null) {
                    Debug.Log($"Player not found for user. Skipping aggregation resolution: {r.user.username}, Page {r.page}");
                }
                else {
                    var ranking = GetPageRanking(r.page, r.user);

                    Debug.Log($"Successfully Generated Aggregated Ranking for user {r.user.username}, Page {r.page}");

                    targetPlayer.TargetHandleAggregatedRanking(ranking, r.page);
                    // Pages with no rounds get a random shuffle, which is not counted as shown and
                    // not logged.
                    if (pageRounds[r.page] > 0) {
                        AddShownRanking(ranking, r.page, r.user);
                    }

                    aggregationQueue.ResolveRequest(r, ranking);
                    Debug.Log("Created and resolved ranking request for: " + r.user.username + ".");
                }
            }
            catch {
                Debug.LogWarning($"Could not generate ranking request for: {r.user}, page {r.page}");
            }
        }

        // Cleared even when some requests were skipped or failed; the next pass comes from the
        // periodic tick or a new update.
        aggregationQueue.hasNewUpdates = false;
    }


    /// <summary>
    /// Counts each item at the rank it was shown, then logs the event. The shown counter is per
    /// current page, while the user's last submission and the received counter come from the
    /// earlier page with the same question, because that is what the ranking was built from.
    /// ToArray copies the arrays, so later increments do not change a logged entry.
    /// </summary>
    public void AddShownRanking(List<string> shownRanking, int page, User user) {
        Debug.Log("Received ShownRanking from: " + user.uniqueID + "-" + user.username + ": " +
                  DebugLogUtils.ListToItemizedString(shownRanking) + " \n Incrementing Shown Rankings... ");
        for (int i = 0; i < shownRanking.Count; i++) {
            shownRankCounter[page][GetCounterIndexFromString(shownRanking[i], i, page)] += 1;
        }

        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(page);
        QuestionResponse lastSubmittedByUser =
            questionResponses.FindLast(o => o.user == user && o.page == lastPageOfSameQuestion);

        AggregationLogEntry currentEntry = new AggregationLogEntry(page, user, shownRanking, Time.fixedTime,
            lastSubmittedByUser, shownRankCounter[page].ToArray(),
            receivedRankCounter[lastPageOfSameQuestion].ToArray());
        aggregationLog.Add(currentEntry);
        Debug.Log("Updated Shown Ranks.");
    }

    /// <summary>
    /// Hyperswarm and bootstrapping report their configured group sizes; any other mechanism
    /// reports the actual response count.
    /// </summary>
    public int GetNumResponsesInAggregation(int pageID) {
        if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm) {
            return sessionSettings.hyperswarmSize;
        }
        else if (sessionSettings.aggregationMechanism == AggregationMechanism.bootstrapping) {
            return sessionSettings.bootstrappingSamples;
        }

        return GetNumResponsesToPage(pageID);
    }

    /// <summary>
    /// Returns 0 for pages outside the list and pages with no rounds. Otherwise it returns the
    /// count of the earlier page with the same question. Example: IDs [0, 1, 0, 1], page 2 reads
    /// page 0's count.
    /// </summary>
    public int GetNumResponsesToPage(int pageID) {
        if (pageID >= pageRounds.Count || pageID < 0) {
            return 0;
        }

        if (pageRounds[pageID] <= 0) {
            return 0;
        }
        
        int lastDuplicate = FindLastInstanceOfQuestion(pageID);
        return  responsesReceivedToPage[lastDuplicate];
    }

    private void IncrementPageResponseCounter(QuestionResponse response) {
        responsesReceivedToPage[response.page] += 1;
    }

    /// <summary>
    /// Rebuilds the consensus from all responses to the page with rank sums, stores it, and may
    /// open the next page.
    /// </summary>
    private void RecalculateQuestionRankings(QuestionResponse qR) {
        if (!isServer) {
            Debug.Log("Question Ranking call not called from SERVER!");
            return;
        }

        Debug.Log("Server now recalculating question rankings");
        List<QuestionResponse> newResponses =
            questionResponses.FindAll(o => o.page == qR.page);
        List<string> newOrder = CalculateRankingFromResponses(newResponses);


        SetNewOrder(newOrder, qR.page);
        MaybeEnableNextPage();
    }

    /// <summary>
    /// Pages with no rounds get a shuffle of the stored order. Otherwise only the probabilistic
    /// mechanism is handled, and any other mechanism returns null.
    /// </summary>
    public List<string> GetPageRanking(int pageID, User user) {
        if (pageRounds[pageID] <= 0) {
            return RandomizeOrder(pageRankings[pageID]);
        }

        if (sessionSettings.aggregationMechanism == AggregationMechanism.probabilistic) {
            return GetProbabilisticRanking(pageID, user);
        }
        else {
            Debug.LogError(
                $"Aggregation Mechanism not found or no longer supported. Page: {pageID}, mechanism: {sessionSettings.aggregationMechanism}.");
            return null;
        }
    }

    /// <summary>
    /// Returns the stored consensus of the earlier page with the same question; the user is not
    /// consulted.
    /// </summary>
    public List<string> GetFullRanking(int pageID, User user) {
        int lastDuplicate = FindLastInstanceOfQuestion(pageID);
        return pageRankings[lastDuplicate];
    }

    /// <summary>
    /// Draws bootstrappingSamples responses with replacement from the earlier instance's page,
    /// skipping the index of the user's first response there, and aggregates them by rank sums.
    /// </summary>
    public List<string> GetBootstrappedRanking(int pageID, User user) {
        int numBootstrapSamples = sessionSettings.bootstrappingSamples;
        int lastDuplicate = FindLastInstanceOfQuestion(pageID);
        List<QuestionResponse> pageResponses =
            questionResponses.FindAll(o => o.page == lastDuplicate);


        List<QuestionResponse> chosenUsersRanks = new List<QuestionResponse>();
        List<int> indicesAdded = new List<int>();
        int randomIndex;
        int ownUserIndex = pageResponses.FindIndex(o => o.user.uniqueID == user.uniqueID);
        for (int i = 0; i <
                        numBootstrapSamples; i++) //select numBS items randomly (sort of, they can repeat). Don't include the target user.
        {
            randomIndex = UnityEngine.Random.Range(0, pageResponses.Count);
            if (randomIndex == ownUserIndex) {
                // A draw that hits the user's own index is repeated, so exactly
                // numBootstrapSamples responses are collected.
                i--;
                continue;
            }

            indicesAdded.Add(randomIndex);
            chosenUsersRanks.Add(pageResponses[randomIndex]);
        }

        Debug.Log($"Defined {numBootstrapSamples} users to aggregate for user {ownUserIndex}: " +
                  DebugLogUtils.ListToItemizedString(indicesAdded) + " ");
        List<string> ranking = CalculateRankingFromResponses(chosenUsersRanks, true);
        Debug.Log("Calculated Bootstrapped Ranking with users: " + DebugLogUtils.ListToItemizedString(ranking));
        return ranking;
    }

    /// <summary>
    /// Zeroes every cell below clipping * total / numItems, then normalizes in place. Example:
    /// total 1, 4 items, clipping 0.5 gives threshold 0.125, so a cell at 0.1 is dropped.
    /// </summary>
    public float[] ClipCounts(float[] weights, int numItems) {
        float sum = 0;
        for (int i = 0; i < weights.Length; i++) {
            if (weights[i] >= 0) {
                sum += weights[i];
            }
        }

        for (int i = 0; i < weights.Length; i++) {
            if (weights[i] < sessionSettings.clipping * sum / numItems) {
                weights[i] = 0;
            }
        }

        weights = NormalizeFloatArray(weights);

        return weights;
    }

    /// <summary>
    /// For each item, trims thin tails at both ends of its rank distribution. From the best rank,
    /// cells are zeroed while the running sum stays below clipping / numItems. The first cell
    /// reaching the threshold takes the whole running sum, and the same is then done from the worst
    /// rank. Example: item cells [0.02, 0.05, 0.1, 0.08], threshold 0.1: forward gives [0, 0, 0.17,
    /// 0.08], backward gives [0, 0, 0.25, 0], so the item's mass is kept.
    /// </summary>
    public float[] ClipOutliers(float[] weights, int page, int numItems) {
        weights = NormalizeFloatArray(weights);

        for (int itemId = 0; itemId < numItems; itemId++) {
            float sum = 0;
            for (int rank = 0; rank < numItems; rank++) {
                int c = GetCounterIndexFromRank(page, rank, itemId);
                sum += weights[c];
                if (sum < sessionSettings.clipping / numItems) {
                    weights[c] = 0;
                }
                else {
                    weights[c] = sum;
                    break;
                }
            }

            sum = 0;
            for (int rank = numItems - 1; rank > -1; rank--) {
                int c = GetCounterIndexFromRank(page, rank, itemId);
                sum += weights[c];
                if (sum < sessionSettings.clipping / numItems) {
                    if (weights[c] > 0) {
                        Debug.Log(
                            $"Normalized nonzero weight: {weights[c]}, item {itemId}, rank {rank}");
                    }

                    weights[c] = 0;
                }
                else {
                    weights[c] = sum;
                    break;
                }
            }
        }

        weights = NormalizeFloatArray(weights);

        return weights;
    }

    void LogWeightSelectionError(float[] weights, User user, List<int> itemIDsChosen) {
        string weightString = DebugLogUtils.ListToItemizedString(weights.ToList());
        string itemString = DebugLogUtils.ListToItemizedString(itemIDsChosen);
        Debug.LogWarning(
            $"This is unexpected: " + weightString + ", user: "
                                                   + user.username + ", chosen items: " + itemString + ", ");
    }

    /// <summary>
    /// Roulette-wheel choice over positive weights. Example: weights [0, 2, 1, 1] have cumulative
    /// shares 0.5, 0.75 and 1.0 at indices 1 to 3, so a random value of 0.6 picks index 2. Zero and
    /// negative weights are skipped and can never be chosen.
    /// </summary>
    public int GetRandomWeightedIndex(float[] weights, User user,
        List<int> itemIDsChosen) // See also https://forum.unity.com/threads/random-numbers-with-a-weighted-chance.442190/ for c++
    {                             // https://cs.stackexchange.com/questions/50928/randomly-selecting-an-element-with-decaying-probabilities
        if (weights == null || weights.Length == 0) {
            Debug.LogWarning($"weights not initialized correctly. They are: {weights}");
            LogWeightSelectionError(weights, user, itemIDsChosen);
            return UnityEngine.Random.Range(0, weights.Length - 1);
        }

        // With no positive mass the choice falls back to an unweighted random index.
        if (weights.Sum() <= 0) {
            Debug.LogWarning("Weights equal 0");
            LogWeightSelectionError(weights, user, itemIDsChosen);
            return UnityEngine.Random.Range(0, weights.Length - 1);
        }


        float totalSum = 0;
        for (int i = 0; i < weights.Length; i++) {
            if (weights[i] >= 0) {
                totalSum += weights[i];
            }
        }

        // Random.value can return 1; the last positive weight then needs the cumulative share to
        // reach exactly 1.
        float randomNumber = UnityEngine.Random.value;
        float sum = 0;
        for (int i = 0; i < weights.Length; i++) {
            if (weights[i] <= 0) {
                continue;
            }

            sum += weights[i] / totalSum;
            // required weights[i] greater than 0 if the randomnumber == 0

            if (sum >= randomNumber)
            {
                return i;
            }
        }


        // Reached when float rounding leaves the cumulative share just under the random value;
        // picks uniformly among indices not yet in itemIDsChosen.
        Debug.LogWarning("Item not chosen!");
        LogWeightSelectionError(weights, user, itemIDsChosen);
        List<int> itemIDsRemaining = Enumerable.Range(0, weights.Length).Except(itemIDsChosen).ToList();
        return itemIDsRemaining[UnityEngine.Random.Range(0, itemIDsRemaining.Count)];
    }

    /// <summary>
    /// Chooses which ranks to sum for the slot at position currentRankIndex in rankOrder. It takes
    /// the prefix up to that slot and keeps the entries whose position has the same parity, except
    /// on the final slot, which takes all. Example: rankOrder [4, 0, 3, 1, 2] and index 2 give [4,
    /// 3]; index 1 gives [0]. The slot's own rank is always included.
    /// </summary>
    public List<int> GetRanksToAggregate(List<int> rankOrder, int currentRankIndex) {
        List<int> ranksToAggregate = rankOrder.GetRange(0, currentRankIndex + 1);
        if (currentRankIndex == rankOrder.Count - 1) {
            return ranksToAggregate;
        }
        else {
            return ranksToAggregate.Where((o, i) => i % 2 == currentRankIndex % 2)
                .ToList(); // select every other item.
        }
    }

    /// <summary>
    /// Returns a new array divided by its sum, without clamping negatives; an all-zero input yields
    /// zeros instead of dividing by zero.
    /// </summary>
    public float[] ArrayToFrequency(float[] a) {
        float[] f = new float[a.Length];
        float sum = 0;
        for (int i = 0; i < a.Length; i++) {
            sum += a[i];
        }

        if (sum == 0) {
            sum = 1;
        }

        for (int i = 0; i < a.Length; i++) {
            f[i] = a[i] / sum;
        }

        return f;
    }

    /// <summary>
    /// Works in place: clamps negatives to 0, divides by the sum, and returns the same array. An
    /// all-zero array stays zero. Callers pass arrays from ArrayToFrequency, so the counters
    /// themselves are not changed.
    /// </summary>
    private float[] NormalizeFloatArray(float[] floatArray) {
        float sum = 0;
        for (int i = 0; i < floatArray.Length; i++) {
            floatArray[i] = Mathf.Max(0, floatArray[i]);
            sum += floatArray[i];
        }

        if (sum == 0) {
            sum = 1;
        }

        for (int i = 0; i < floatArray.Length; i++) {
            floatArray[i] /= sum;
        }

        return floatArray;
    }

    /// <summary>
    /// Turns clipped frequencies into per-cell selection weights. Cells the user already placed
    /// items in are pushed down, and so are cells already shown often on this page. Both branches
    /// also add a small fraction of the item frequency back, so supported cells keep some weight.
    /// </summary>
    private float[] GetSelectionProbabilities(float[] clippedFrequencies, int lastPageOfSameQuestion, int currentPage,
        float[] submittedFrequency,
        int numResponses) {
        int length = receivedRankCounter[lastPageOfSameQuestion].Length;
        float[] probabilityOfSelection = new float[length];

        // Without feedback, the clipped frequencies are used directly as selection weights.
        if (!sessionSettings.feedback) {
            return clippedFrequencies;
        }

        // In challenge mode the shown frequency is subtracted first and the result renormalized.
        // Then half of the user's own placements is subtracted, steering the ranking away from
        // what the user submitted.
        if (sessionSettings.challenge) {
            float[] postWeighting = new float[length];
            itemRankFrequency = clippedFrequencies;
            shownRankFrequency = ArrayToFrequency(shownRankCounter[currentPage]);
            for (int i = 0; i < length; i++) {
                postWeighting[i] = Mathf.Max(itemRankFrequency[i] - shownRankFrequency[i], 0);
            }

            postWeighting = NormalizeFloatArray(postWeighting);

            for (int i = 0; i < length; i++) {
                probabilityOfSelection[i] = Mathf.Max(postWeighting[i] - submittedFrequency[i] / 2, 0) +
                                            0.00001f * itemRankFrequency[i];
            }
        }
        else {
            // This branch works from the unclipped received counter, and the user's placements are
            // scaled down by the response count rather than halved.
            itemRankFrequency = ArrayToFrequency(
                receivedRankCounter[lastPageOfSameQuestion]);
            shownRankFrequency = ArrayToFrequency(shownRankCounter[currentPage]);

            for (int i = 0; i < receivedRankCounter[lastPageOfSameQuestion].Length; i++) {
                probabilityOfSelection[i] = Mathf.Max(itemRankFrequency[i] - shownRankFrequency[i] -
                                                      submittedFrequency[i] / numResponses, 0) +
                                            0.01f * (itemRankFrequency[i]);
            }
        }

        return probabilityOfSelection;
    }

    /// <summary>
    /// Fills ranks in the order given by rankOrder. For each slot, an unchosen item's weight is the
    /// sum of its selection probabilities over the ranks that GetRanksToAggregate returns, and one
    /// item is drawn by weight. Chosen items keep weight 0 and cannot be drawn twice.
    /// </summary>
    public string[] SelectItems(int numItems, List<int> rankOrder, float[] probabilityOfSelection,
        int lastPageOfSameQuestion,
        User user) {
        List<int> itemIndicesChosen = new List<int>();
        float[] countsRemaining;
        string[] newRanking;

        for (int currentRank = 0; currentRank < numItems; currentRank++) {
            List<int> ranksToAggregate =
                GetRanksToAggregate(rankOrder, currentRank);
            countsRemaining = new float[numItems];
            for (int itemID = 0; itemID < numItems; itemID++) {
                if (itemIndicesChosen.Contains(itemID)) {
                    continue;
                }

                // Mathf.Epsilon keeps every unchosen item strictly positive, so one can still be
                // drawn when all its probabilities are zero.
                countsRemaining[itemID] +=
                    Mathf.Epsilon; // adding in an epsilon so it will break ties based on remaining submission

                foreach (int rank in ranksToAggregate) {
                    countsRemaining[itemID] += probabilityOfSelection[
                        GetCounterIndexFromRank(lastPageOfSameQuestion, rank, itemID)];
                }
            }

            if (countsRemaining.Sum() == 0) {
                Debug.LogError("CountsRemaining sums to 0, position 2");
            }

            int chosenIndex = GetRandomWeightedIndex(countsRemaining, user, itemIndicesChosen);
            if (chosenIndex == -1) {
                Debug.LogError("Shouldn't be");
            }

            itemIndicesChosen.Add(chosenIndex);
        }

        // The k-th drawn item goes to rank rankOrder[k], turning draw order back into rank order.
        newRanking = new string[numItems];
        for (int rank = 0; rank < numItems; rank++) {
            string item = pageSettings[lastPageOfSameQuestion].objects[itemIndicesChosen[rank]];
            newRanking[rankOrder[rank]] = item;
        }

        return newRanking;
    }

    /// <summary>
    /// Builds a ranking for one user from the counters of the earlier page with the same question.
    /// It marks the user's own last submission there, clips and converts the frequencies into
    /// selection weights, and draws items rank by rank.
    /// </summary>
    public List<string> GetProbabilisticRanking(int pageID, User user) {
        Debug.Log($"Creating probabilistic ranking for: {user.username}, page: {pageID}");
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        int numItems = pageSettings[lastPageOfSameQuestion].objects.Count;


        string[] newRanking = new string[numItems];
        List<int> rankOrder = Enumerable.Range(0, numItems).ToList();
        // Sorts ranks by distance from the middle and reverses, so the outer ranks are filled
        // first; for 5 items the order is 4, 0, 3, 1, 2.
        rankOrder = rankOrder.OrderBy(o => Mathf.Abs(o - (rankOrder.Count / 2))).Reverse()
            .ToList(); // make it so we aggregate the outer items first.

        Debug.Log("Get the user's last ranking for this question.");
        QuestionResponse lastQR =
            questionResponses.FindLast(o => o.user == user && o.page == lastPageOfSameQuestion);
        // Holds a 1 in each (rank, item) cell of the user's last submission. totalResponses stays
        // 1 when there is none, which keeps the later division safe.
        float[] submittedFrequency = new float[receivedRankCounter[pageID].Length];
        int totalResponses = 1;
        if (lastQR != null) {
            for (int rank = 0; rank < lastQR.finalList.Count; rank++) {
                int objectid = pageSettings[pageID].objects.FindIndex(o => o == lastQR.finalList[rank]);
                submittedFrequency[GetCounterIndexFromRank(lastPageOfSameQuestion, rank, objectid)] += 1;
            }

            totalResponses = questionResponses.FindAll(o => o.page == lastPageOfSameQuestion).Count;
        }


        Debug.Log("Apply clipping to received probabilities, then get selection probabilities from that.");
        
        float[] rawFrequencies = ArrayToFrequency(receivedRankCounter[lastPageOfSameQuestion]);

        float[] clippedFrequencies;
        if (sessionSettings.outlierClipping) {
            clippedFrequencies = ClipOutliers(rawFrequencies, pageID, numItems);
        }
        else {
            clippedFrequencies = ClipCounts(rawFrequencies, numItems);
        }


        float[] probabilityOfSelection = GetSelectionProbabilities(clippedFrequencies,
            lastPageOfSameQuestion, pageID, submittedFrequency, totalResponses);

        Debug.Log("Generate a final set of chosen rankings from this list");

        // In challenge mode with a prior submission, five candidate rankings are drawn and the one
        // farthest from the user's last list by MoveAlgorithm.Distance is kept; the strict
        // comparison keeps the earliest on ties.
        if (sessionSettings.challenge && lastQR != null) {
            float maxMoveDistance = float.NegativeInfinity;

            List<string> currentRanking = lastQR.finalList;

            for (int i = 0; i < 5; i++) {
                string[] potentialNewRanking = SelectItems(numItems, rankOrder, probabilityOfSelection,
                    lastPageOfSameQuestion, user);

                float dist = MoveAlgorithm.Distance(potentialNewRanking.ToList(), currentRanking);
                if (dist > maxMoveDistance) {
                    Debug.Log(string.Format("{0}, {1},{2},{3}", dist, maxMoveDistance, potentialNewRanking, currentRanking));
                    newRanking = potentialNewRanking;
                    maxMoveDistance = dist;
                }
            }
        }
        else {
            newRanking = SelectItems(numItems, rankOrder, probabilityOfSelection, lastPageOfSameQuestion, user);
        }

        Debug.Log("Rankings Generated");
        return newRanking.ToList();
    }

    /// <summary>
    /// Scores each item by the sum of its 0-based ranks across responses and orders by ascending
    /// score. Example: [A, B, C] and [A, C, B] give A = 0, B = 3, C = 3. Items missing from every
    /// response do not appear in the result.
    /// </summary>
    List<string> CalculateRankingFromResponses(List<QuestionResponse> responses, bool printCounts = false) {
        Debug.Log("CalculateRankingFromResponses: Calculating Local Group Ranking for userIDs");
        Dictionary<string, int> scores = new Dictionary<string, int>();

        //Score responses by incumbered rank
        foreach (QuestionResponse response in responses) {
            for (int rank = 0; rank < response.finalList.Count; rank++) {
                if (!scores.ContainsKey(response.finalList[rank])) {
                    scores.Add(response.finalList[rank], 0);
                }

                scores[response.finalList[rank]] += rank;
            }
        }

        //Generate a new ranking
        List<string> newRanking = new List<string>();
        foreach (KeyValuePair<string, int> item in scores.OrderBy(key => key.Value)) {
            newRanking.Add(item.Key);
        }

        if (printCounts) {
            Debug.Log(scores);
        }

        return newRanking;
    }

    /// <summary>
    /// At each step, takes a random element from the first min(maxMovement, remaining) entries of
    /// what is left. The default of the full count makes this a uniform shuffle. With maxMovement
    /// 2, each pick comes from the first two remaining elements, so items stay near their original
    /// spots.
    /// </summary>
    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement = -1) {
        if (maxMovement == -1) {
            maxMovement = elementOrder.Count;
        }

        List<string> reordered = new List<string>();
        List<string> builder = new List<string>(elementOrder);
        int numElements = builder.Count;
        for (int i = 0; i < numElements; i++) {
            var index = UnityEngine.Random.Range(0, Mathf.Min(maxMovement, numElements - i));
            reordered.Add(builder[index]);
            builder.RemoveAt(index);
        }

        return reordered;
    }

    void PrintRankings() {
        for (int i = 0; i < pageRankings.Count; i++) {
            Debug.Log($"Page {i} ranking: {pageRankings[i].Count} Items \n {FormatListOfStrings(pageRankings[i])}");
        }
    }

    string FormatListOfStrings(List<string> listString) {
        string text = "";
        foreach (string element in listString) {
            text += element + "\n";
        }

        return text;
    }


    /// <summary>
    /// Server-only. Replaces the stored consensus for the page; the assignment replicates through
    /// the pageRankings SyncList.
    /// </summary>
    void SetNewOrder(List<string> newOrder, int page) {
        if (!isServer) {
            Debug.Log("SetNewOrder not called from SERVER!");
            return;
        }

        while (pageRankings.Count < page) {
            pageRankings.Add(new List<string>());
        }

        pageRankings[page] = newOrder;
        Debug.Log($"New Order set for round {page}: {newOrder}, numItems: {newOrder.Count}");
    }

    /// <summary>
    /// Server-only. Opens at most one page per call, and none once the active page is the last.
    /// </summary>
    private void MaybeEnableNextPage() {
        if (!isServer) {
            Debug.Log("EnableNewPage not called from SERVER!");
            return;
        }
        Debug.Log("MaybeEnableNextPage");

        if (IsFinished(activePageID)) {
            return;
        }

        if (IsNextPageReady()) {
            OpenNextPage();
        }
    }

    /// <summary>
    /// Advances exactly one page; MaybeEnableNextPage calls it only when the active page is not the
    /// last.
    /// </summary>
    public void OpenNextPage() {
        if (!isServer) {
            Debug.Log("OpenNextPage not called from SERVER!");
            return;
        }

        activePageID++;
        Debug.Log($"Page {activePageID} now active!");
    }

    /// <summary>
    /// Answers for the whole session; the page argument is not consulted.
    /// </summary>
    public bool IsHyperswarmEnabled(int page) {
        return sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm;
    }

    /// <summary>
    /// Searches backwards from page - 1 for the nearest page with the same question ID, never
    /// returning the page itself. Example: IDs [0, 1, 0, 1], page 3 gives 1 and page 2 gives 0.
    /// With no earlier match it logs an error and returns 0.
    /// </summary>
    public int FindLastInstanceOfQuestion(int page) {
        int trueIndex = pageQuestionIDs[page];
        for (int i = page - 1; i >= 0; i--) {
            if (pageQuestionIDs[i] == trueIndex) {
                return i;
            }
        }

        Debug.LogError("Question Not Found");
        return 0;
    }

    /// <summary>
    /// Copies the SyncList's current elements into a new plain List, so later sync changes do not
    /// affect the copy.
    /// </summary>
    public List<string> ConvertSyncListToList(SyncList<string> sList) {
        List<string> newList = new List<string>();
        foreach (var element in sList) {
            newList.Add(element);
        }

        return newList;
    }

    public List<int> ConvertSyncListToList(SyncList<int> iList) {
        List<int> newList = new List<int>();
        foreach (var element in iList) {
            newList.Add(element);
        }

        return newList;
    }
}
