/*
 * Runs one player's side of a ranking session on the flip chart UI. Init must run first, because
 * it fetches the game state, animator, audio source and child controllers that the page methods
 * use. Pages are addressed by index into the game state's per-page arrays: LoadQuestion or
 * FinishQuestion picks the next page, and LoadNextPage sets up the animator, timer and
 * instructions, while pages with a positive round value wait for SetNewPageOrder to deliver their
 * order. SubmitRanking sanitizes the reordered list and sends it through the player, then either
 * finishes the page or shows a follow-up screen whose submission finishes it. Each player's last
 * answer is kept per question ID, so a later round of that question can start from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Debug = UnityEngine.Debug;

public class FlipChartController : MonoBehaviour
{
    [Header("Object References")]
    [SerializeField] int currentPage = -1;
    public Question currentQuestion;
    /// <summary>
    /// The player's own previous ranking for the current question, set by UpdatePageVariables only
    /// on pages whose round value is positive; it is the starting list and the source order of the
    /// round transition animation.
    /// </summary>
    List<string> userResponsesToLastRound;
    /// <summary>
    /// Indexed by question ID rather than page index, so every round of one question reads and
    /// writes the same slot; SubmitRanking pads it with empty lists on demand.
    /// </summary>
    List<List<string>> lastResponsesToQuestions = new List<List<string>>();
    /// <summary>
    /// Order for the page being loaded: a full shuffle for pages with a round value of zero or
    /// less, otherwise an order taken from the game state's rankings or received through
    /// SetNewPageOrder.
    /// </summary>
    List<string> newPageOrder;

    [Header("In Game References")]
    public static FlipChartController instance;
    RoundCounterController roundCounter;
    InstructionController instructionController;
    public GameStateInterface gameState;
    public DatabaseAccessor database;
    public Player player;
    public Color background;
    /// <summary>
    /// Starts at the page's default flips and is replaced in AnimateRoundTransition; the value at
    /// submit time is sent with the QuestionResponse.
    /// </summary>
    int flipsAvailable;
    /// <summary>
    /// Set true only at the very end of Init.
    /// </summary>
    public bool ready;
    public bool darkMode;

    [Header("Preset References")]
    public bool useFlipsByDefault;
    public List<string> exampleQuestionDesiredOrder;
    public QuestionSettings exampleQuestion;
    public ListController listController;
    public CounterController arrowCounter;
    public TimerController timer;
    public TMP_Text questionFrontText;
    public GameObject endPanel;
    public WaitScreenController waitScreen;
    public Transform scrollViewTransform;
    public ButtonController buttonController;
    public NewRoundScreenController newRoundScreen;
    public GroupCursorController groupCursor;
    public GameObject disableUIScreen;
    public FollowUpScreenController followUpScreen;
    Animator animator;
    public AudioClip flipSound;
    AudioSource audioSource;
    public GlassPaneController glassPane;
    public ProgressBarController progressBar;
    public IFrameController iFrameController;
    public RectTransform confirmationPrompt;

    // Start is called before the first frame update
    public virtual void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Must run before any page method, because animator, gameState, audioSource and the child
    /// controllers are assigned only here.
    /// </summary>
    public void Init()
    {
        roundCounter = this.GetComponentInChildren<RoundCounterController>();
        roundCounter.Init();
        instructionController = this.GetComponentInChildren<InstructionController>();
        instructionController.Init();
        // Looks the game state up by its exact object name; if no object has that name, Find
        // returns null and the GetComponent call throws.
        gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
        animator = GetComponent<Animator>();
        waitScreen.gameObject.SetActive(false);

        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();
        confirmationPrompt.gameObject.SetActive(false);

        // Broadcasts the current darkMode value once so subscribers match it before the first
        // button press.
        RefreshDarkMode();
        ready = true;
    }

    // Update is called once per frame
    void Update()
    {

        // Polled every frame, so an expired timer submits whatever order the list holds, bypassing
        // the confirmation prompt that MaybeSubmitRanking can show.
        if (timer.IsFinished())
        {
            timer.Stop();
            SubmitRanking();
        }
    }

    public void SetupPlayerReference(Player p)
    {
        this.player = p;
    }

    /// <summary>
    /// Sets up the example question with the page index at -1, so the page-based text methods do
    /// nothing during the example; scrolling, buttons, the timer and the flip counter are all
    /// disabled or hidden.
    /// </summary>
    public async void LoadStart()
    {


        listController.Init(exampleQuestion.objects, false, useFlipsByDefault);
        arrowCounter.Init(exampleQuestion.objects.Count, false);

        currentPage = -1;

        timer.Init(1, true);

        SetInstructionView();

        RectTransform rt = scrollViewTransform.GetComponent<RectTransform>();
        // Moves the list 500 units down from its anchor while the overview instructions are shown.
        rt.anchoredPosition = new Vector2(0, -500);

        questionFrontText.text = exampleQuestion.text;

        roundCounter.frontText.text = "Example Question";

        instructionController.SetOverviewInstructions();


        buttonController.DisableAllButtons();
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;
        roundCounter.SetQuestionText("");

        timer.ToggleShown(false);
        arrowCounter.SetVisibility(false);
    }

    public void ShowExampleReorder()
    {
        instructionController.SetOverviewInstructions2();
        animator.SetTrigger("Animate");
    }

    /// <summary>
    /// The group cursor drags the example items into exampleQuestionDesiredOrder; the begin button
    /// and animator are handed over so the demonstration can drive them.
    /// </summary>
    public void TriggerExampleReorder()
    {
        groupCursor.SetMode(GroupCursorMode.cursor);
        groupCursor.DemonstrateReorder(listController.GetListElements(), exampleQuestion.objects, exampleQuestionDesiredOrder, buttonController.beginButton, animator);
    }

    /// <summary>
    /// Sets currentPage to pageID - 1 so the shared "currentPage + 1" pattern used by
    /// FinishQuestion loads pageID; LoadNextPage then sets currentPage to pageID itself.
    /// </summary>
    public async void LoadQuestion(int pageID)
    {
        animator.SetTrigger("Begin");

        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;
        arrowCounter.Init(gameState.GetDefaultPageFlips(pageID));

        currentPage = pageID - 1;


        timer.ToggleShown(true);

        newPageOrder = GetPageOrder(currentPage + 1);
        LoadNextPage(currentPage + 1);
    }


    /// <summary>
    /// Builds the result by repeatedly taking a random item from the first min(maxMovement,
    /// remaining) items of the leftovers. With ["a","b","c"] and maxMovement 2: step 0 takes a or b
    /// (say b, leaving [a,c]), step 1 takes a or c, step 2 takes the only item left. maxMovement of
    /// 1 keeps the order unchanged, and a value at least the list length gives a uniform shuffle.
    /// An empty input returns an empty list.
    /// </summary>
    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        List<string> randomizedOrder = new List<string>();



        List<string> leftOver = new List<string>(elementOrder);


        int count = leftOver.Count;
        for (int i = 0; i < count; i++)
        {
            // Random.Range with int arguments excludes the upper bound, so indices run from 0 to
            // min(maxMovement, count - i) - 1.
            int newIndex = UnityEngine.Random.Range(0, Mathf.Min(maxMovement, count - i));

            randomizedOrder.Add(leftOver[newIndex]);
            leftOver.RemoveAt(newIndex);
        }


        return randomizedOrder;
    }


    /// <summary>
    /// Decides what follows a submitted page: the end screen when the game state reports
    /// completion, the wait screen when the next page has a positive round value (its order arrives
    /// later through SetNewPageOrder), or else the next page at once with a freshly shuffled order.
    /// </summary>
    public void FinishQuestion()
    {
        Debug.Log("Ranking Logged.");

        if (gameState.IsFinished(currentPage))
        {
            LoadEndScreen();
            Debug.Log("End screen");
        }
        else if (gameState.pageRounds[currentPage + 1] > 0)
        {
            EnterWaitScreen();
            Debug.Log("Entering wait screen");
        }
        else
        {

            newPageOrder = GetPageOrder(currentPage + 1);
            LoadNextPage(currentPage + 1);
            Debug.Log("Next screen");


        }


    }

    /// <summary>
    /// The ConfidenceResponse is built before FinishQuestion runs, because FinishQuestion can call
    /// LoadNextPage and change currentPage.
    /// </summary>
    public async void SubmitConfidencePage()
    {
        Debug.Log("Submitted Confidence");
        List<float> confidence = followUpScreen.GetResponses();
        ConfidenceResponse confidenceResponse = new ConfidenceResponse(currentPage, player.user, confidence);
        player.LogConfidenceMessage(confidenceResponse);
        animator.SetTrigger("Submit Confidence");
        FinishQuestion();
        followUpScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// The first pass keeps the first occurrence of each item that appears in the page's objects
    /// list, in submitted order, dropping duplicates and unknown items. The second pass appends any
    /// missing objects in objects-list order. Example: objects [A,B,C] and ranking [B,X,B,A] give
    /// [B,A] after the first pass (X is unknown, the second B is a duplicate), then [B,A,C].
    /// </summary>
    public List<string> SanitizeRanking(List<string> ranking, int page)
    {
        List<string> sanitizedRanking = new List<string>();
        List<string> objects = gameState.pageSettings[page].objects;
        for (int i = 0; i < ranking.Count; i++)
        {
            if (!sanitizedRanking.Contains(ranking[i]) && objects.Contains(ranking[i]))
            {
                sanitizedRanking.Add(ranking[i]);
            }
            else
            {

                Debug.LogWarning(string.Format("SANITIZATION: Did not add an item from the submitted list to the sanitized list: {0}. Was it in the sanitized list already? {1}. Was it not in the Server-set objects list? {2}", ranking[i], !sanitizedRanking.Contains(ranking[i]), objects.Contains(ranking[i])));
                Debug.Log(string.Format("SANITIZATION: Did not add an item from the submitted list to the sanitized list: {0}. Was it in the sanitized list already? {1}. Was it not in the Server-set objects list? {2}", ranking[i], !sanitizedRanking.Contains(ranking[i]), objects.Contains(ranking[i])));
            }
        }

        if (sanitizedRanking.Count != objects.Count)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (!sanitizedRanking.Contains(objects[i]))
                {
                    sanitizedRanking.Add(objects[i]);
                    Debug.LogWarning("SANITIZATION: Added an item that wasn't there before! " + objects[i]);
                    Debug.Log("SANITIZATION: Added an item that wasn't there before! " + objects[i]);
                }
            }
        }

        return sanitizedRanking;
    }



    /// <summary>
    /// Asks for confirmation when time remains and the move history holds fewer than two entries;
    /// otherwise submits straight away.
    /// </summary>
    public void MaybeSubmitRanking()
    {
        if (!timer.IsFinished() && listController.moveHistory.GetMoveHistory().Count < 2)
        {
            DisplayConfirmPrompt();
            return;
        }
        SubmitRanking();
    }

    void DisplayConfirmPrompt()
    {
        confirmationPrompt.gameObject.SetActive(true);
    }

    public void HideConfirmPrompt()
    {
        confirmationPrompt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Order matters here: pending drags are cancelled and the move is logged before the current
    /// order is read, so the submission reflects the list as the player left it.
    /// </summary>
    public void SubmitRanking()
    {
        HideConfirmPrompt();
        timer.Stop();
        arrowCounter.SetVisibility(false);

        foreach (ReorderableListElement element in transform.GetComponentsInChildren<ReorderableListElement>())
        {
            element.MaybeCancelDrag();
        }

        listController.LogMoveNextFrame();

        List<string> userRanking = listController.moveHistory.GetCurrentMove();
        userRanking = SanitizeRanking(userRanking, currentPage);

        // Pads the list so the slot for this question ID exists; e.g. with one stored list and
        // question ID 3, three empty lists are added, giving a count of 4.
        while (lastResponsesToQuestions.Count <= gameState.pageQuestionIDs[currentPage])
        {
            lastResponsesToQuestions.Add(new List<string>());
        }

        Debug.Log(string.Format("Submitting User Ranking: {0}, {1}, {2}", player.user.username, lastResponsesToQuestions.Count, gameState.pageQuestionIDs[currentPage]));
        // The previous answer for this question is read before the slot is overwritten, so the
        // response carries both the old ranking (an empty list the first time) and the new one.
        List<string> lastQuestionResponse = lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]];
        lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]] = userRanking;
        QuestionResponse response = new QuestionResponse(currentPage, player.user, userRanking, listController.moveHistory.GetMoveHistory()[0], lastQuestionResponse, listController.GetMovedItems(), flipsAvailable);
        player.LogRankingMessage(response);

        // The animator receives the follow-up type as its integer enum value.
        animator.SetInteger("Follow Up Question Type", (int)gameState.sessionSettings.followUpQuestion);
        animator.SetTrigger("Submit Ranking");

        //just submit right away in the case of no followup question
        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.none)
        {
            animator.SetBool("Show Confidence Question", false);
            FinishQuestion();
            return;
        }

        //just submit in the case of a follow up question, but we're onthe last round
        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.top && gameState.pageRounds[currentPage] == 0)
        {
            animator.SetBool("Show Confidence Question", false);
            FinishQuestion();
            return;
        }

        // The remaining paths leave the page open; SubmitConfidencePage finishes it once the
        // follow-up screen is answered.
        animator.SetBool("Show Confidence Question", true);
        followUpScreen.gameObject.SetActive(true);
        Debug.Log("Played Reset");
        //followupQuestions as necessary
        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.top)
        {
            // userRanking is a sanitized ranking, so its first item is the player's top-ranked
            // object from the page's objects list.
            followUpScreen.EnableTopQuestion(userRanking[0], gameState.pageSettings[currentPage].rankingType);
        }
        else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.topBot)
        {
            followUpScreen.EnableTopAndBotQuestion(userRanking[0], userRanking[userRanking.Count - 1], gameState.pageSettings[currentPage].rankingType);
        }
        else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.scaledRanking)
        {
            followUpScreen.EnableScaledRanking(userRanking);

        }

    }

    /// <summary>
    /// True once the game state's active page index has moved past the page being shown.
    /// </summary>
    bool NextPageReady()
    {
        return gameState.activePageID > currentPage;
    }

    /// <summary>
    /// Shows how many responses the next round still needs: with minResponsesToNextRound 5 and 3
    /// responses counted for page activePageID + 1, it passes 2 and 5.
    /// </summary>
    void EnterWaitScreen()
    {
        animator.SetBool("Waiting For Responses", true);

        timer.Stop();

        waitScreen.SetActive(true, gameState);
        int numResponses = gameState.GetNumResponsesToPage(gameState.activePageID + 1);

        waitScreen.UpdateWaitScreenText(gameState.minResponsesToNextRound - numResponses, gameState.minResponsesToNextRound);
    }

    /// <summary>
    /// Deactivating this object also stops its Update polling.
    /// </summary>
    void LoadEndScreen()
    {
        endPanel.SetActive(true);
        this.gameObject.SetActive(false);
    }

    IEnumerator AwaitSeconds(float time)
    {
        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Question numbers are shown one-based: question ID 0 appears as "Q1". Besides the title, this
    /// loads the list for the page, schedules a label refresh and configures the media window.
    /// </summary>
    public void SetQuestionText()
    {
        if (currentPage >= 0)
        {
            questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageSettings[currentPage].text);
            SetFlipChartContext();
            UpdateListControllerLabels();

            SetupIframe();
        }

    }

    public void SetRoundText()
    {
        if (currentPage >= 0)
        {
            roundCounter.SetFrontText(gameState.pageRounds[currentPage], gameState.pageSettings[currentPage].rounds);
        }

    }

    /// <summary>
    /// The previous answer is looked up only for pages with a positive round value; other pages
    /// leave userResponsesToLastRound as it was.
    /// </summary>
    void UpdatePageVariables()
    {
        if (gameState.pageRounds[currentPage] > 0)
        {
            userResponsesToLastRound = lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]];
        }
        flipsAvailable = gameState.GetDefaultPageFlips(currentPage);
    }

    /// <summary>
    /// "Next Question Is Same" compares this page's question ID with the previous page's; on page 0
    /// the bool keeps its last value.
    /// </summary>
    void SetAnimatorVariables(int page)
    {



        animator.SetInteger("Round ID", gameState.pageRounds[page]);
        if (page > 0)
        {
            animator.SetBool("Next Question Is Same", gameState.pageQuestionIDs[page] == gameState.pageQuestionIDs[page - 1]);
        }

    }

    /// <summary>
    /// After the first page, the new-round animation fires only when the round value differs from
    /// the previous page. On the first page, the progress bar is sized to the page count and the
    /// title and round text are written directly. Every page then resets the timer to maxTime and
    /// hides the wait screen.
    /// </summary>
    void SetPageContext()
    {
        if (currentPage > 0)
        {
            if (gameState.pageRounds[currentPage] != gameState.pageRounds[currentPage - 1])
            {
                animator.SetTrigger("Show New Round");
            }

        }


        else
        {
            progressBar.Init(gameState.pageSettings.Count);
            questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageSettings[currentPage].text);
            roundCounter.SetFrontText(gameState.pageRounds[currentPage], gameState.pageSettings[currentPage].rounds);
        }
        roundCounter.SetQuestionText(gameState.pageQuestionIDs[currentPage], gameState.pageQuestionIDs.Max());
        progressBar.UpdateProgress(currentPage);

        SetInstructionsPage1();

        timer.Init(gameState.maxTime);
        timer.UpdateDisplay();
        timer.ToggleShown(true);
        waitScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Pages with a positive round value start from the player's own previous ranking; the group
    /// order is applied later by AnimateRoundTransition.
    /// </summary>
    void SetFlipChartContext()
    {
        arrowCounter.Init(gameState.GetDefaultPageFlips(currentPage));

        if (gameState.pageRounds[currentPage] > 0)//its from the server
        {
            listController.LoadNewList(userResponsesToLastRound, gameState.showPoints);
        }
        else
        {

            listController.LoadNewList(newPageOrder, gameState.showPoints);


        }
    }

    /// <summary>
    /// Only logs errors and never rejects data. A page mismatch is reported only when the received
    /// page is not the next one and has a positive round value; each item missing from that page's
    /// objects list is reported separately.
    /// </summary>
    void CheckReceivedOrder(List<string> newOrder, int page)
    {
        if (currentPage + 1 != page)
        {
            if (gameState.pageRounds[page] > 0)
            {
                Debug.LogError(string.Format("Doesn't seem we received the right data. Next page = {0}, while data received is for: {1}", currentPage + 1, page));
            }
        }



        foreach (string obj in newOrder)
        {
            if (!gameState.pageSettings[page].objects.Contains(obj))
            {
                Debug.LogError(string.Format("Object not found in list of objects for page {0}: {1}, {2}", page, obj, gameState.pageSettings[page].objects));
            }
        }
    }

    /// <summary>
    /// The order is stored even when CheckReceivedOrder logs errors. Only pages with a positive
    /// round value are loaded from here; for other pages, FinishQuestion and LoadQuestion set
    /// newPageOrder themselves from GetPageOrder before loading.
    /// </summary>
    public void SetNewPageOrder(List<string> newOrder, int page)
    {
        CheckReceivedOrder(newOrder, page);

        newPageOrder = newOrder;


        SetAnimatorVariables(page);
        animator.SetBool("Waiting For Responses", false);

        if (gameState.pageRounds[page] > 0)
        {
            LoadNextPage(page);
        }

        Debug.Log("LOADED");
    }

    /// <summary>
    /// currentPage is assigned first because every helper below reads it; UpdatePageVariables must
    /// precede SetPageContext, since the instructions it sets read userResponsesToLastRound.
    /// </summary>
    void LoadNextPage(int page)
    {
        currentPage = page;
        listController.SetNoFlipFrames(5);
        SetAnimatorVariables(currentPage);
        UpdatePageVariables();
        SetPageContext();
    }

    /// <summary>
    /// The media window opens only on pages whose round value is -1 and whose iFrameURL is not
    /// empty; every other page sends closed settings.
    /// </summary>
    void SetupIframe()
    {
        IFrameSettings settings;
        if (gameState.pageRounds[currentPage] == -1 && gameState.pageSettings[currentPage].iFrameURL != "")
        {
            settings = new IFrameSettings(gameState.pageSettings[currentPage].iFrameURL, true);
        }
        else
        {
            settings = new IFrameSettings("", false);
        }

        iFrameController.SetIFrameSettings(settings);
    }

    async void UpdateListControllerLabels()
    {
        StartCoroutine(UpdateListControllerLabelsCoroutine());
    }

    /// <summary>
    /// Waits 0.01 seconds, so the labels are updated in a later frame, after SetFlipChartContext
    /// has loaded the new list.
    /// </summary>
    IEnumerator UpdateListControllerLabelsCoroutine()
    {
        yield return new WaitForSeconds(0.01f);
        listController.SetNoFlipFrames(5);
        listController.UpdateLabels();
    }

    /// <summary>
    /// The gantry cursor animates the list from the player's previous ranking to the group order
    /// and returns a flip count, which is halved and rounded up: 7 becomes 4, 1 becomes 1, and 0 is
    /// raised to 1. The flip limit and scrolling stay off until GetStartedOnNewRound turns them
    /// back on.
    /// </summary>
    public void AnimateRoundTransition()
    {
        if (gameState.pageRounds[currentPage] == 0)
        {
            return; //Don't animate if it's the last round.
        }

        timer.Pause(true);

        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;
        listController.enforceFlipLimit = false;
        groupCursor.SetMode(GroupCursorMode.gantry);

        arrowCounter.SetVisibility(false);

        flipsAvailable = groupCursor.ReorderList(listController.GetListElements(), userResponsesToLastRound, newPageOrder, buttonController.getStartedButton, animator, 1f);


        //Flips allowed will be set to 50% of the flips that were needed to make the ranking.

        //Sanity check: if animation lowers the number of flips to 0, we will just assign 1 flip.
        flipsAvailable = Mathf.Max(Mathf.CeilToInt(flipsAvailable * 0.5f), 1);

        arrowCounter.Init(flipsAvailable);

        //End of round, so disable button until animation is finished.

        buttonController.getStartedButton.interactable = false;

    }

    public void ShowGroupRanking()
    {
        animator.SetTrigger("Show Group Ranking");

        AnimateRoundTransition();

        // Integer division: a trajectory of 26 points reports (26 - 2) / 8 = 3 moves. A result of
        // 0 or less leaves the cached value in InstructionController unchanged.
        instructionController.SetPolledInstructions2((groupCursor.trajectoryQueue.trajectory.Count - 2) / 8, flipsAvailable); //update the instructions, subtract 2 because 1 for the mouse clicking, 1 for no-movement - we want the log to always reflect whether they chose to move or not.
    }



    /// <summary>
    /// Reloads the list from the order left by the animation with the flip limit enforced again,
    /// then restores dragging, scrolling, the control buttons, the timer and the flip counter.
    /// </summary>
    public void GetStartedOnNewRound()
    {
        listController.enforceFlipLimit = true;
        listController.LoadNewList(listController.GetCurrentOrder(), gameState.showPoints);
        listController.UpdateFlipCount(false); //false indicates that this command is not being triggered by the click of a button

        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;
        scrollViewTransform.GetComponent<ReorderableList>().IsDraggable = true;

        animator.SetTrigger("Expand");
        buttonController.EnableControlButtons();

        timer.Init(gameState.maxTime, false);
        instructionController.ToggleInstructions(false);
        disableUIScreen.SetActive(false);

        arrowCounter.SetVisibility(true);
    }

    public void SetInstructionView()
    {
        instructionController.ToggleInstructions(true);
    }

    /// <summary>
    /// Picks instructions by round value: positive gives the group-ranking text with the flips
    /// between the old and new orders, 0 gives the default text, and -1 gives the media window
    /// text; any other value leaves the text unchanged.
    /// </summary>
    public void SetInstructionsPage1()
    {
        SetInstructionView();

        if (gameState.pageRounds[currentPage] > 0)
        {
            int numFlips = ListController.CalculateFlips(userResponsesToLastRound, newPageOrder);

            string lastResponseString = "USER RANKING OLD: ";
            foreach (string a in userResponsesToLastRound)
            {
                lastResponseString += "\n   " + a;
            }

            lastResponseString += "\n\n New: ";
            foreach (string a in newPageOrder)
            {
                lastResponseString += "\n   " + a;
            }

            lastResponseString += string.Format("\n\n num Flips total: {0}", numFlips);

            Debug.Log(lastResponseString);
            instructionController.SetPolledInstructions1(gameState.pageRounds[currentPage],
                                                    gameState.GetNumResponsesInAggregation(currentPage),
                                                    newPageOrder,
                                                    gameState.GetDefaultPageFlips(currentPage),
                                                    numFlips);
        }

        else if (gameState.pageRounds[currentPage] == 0)
        {
            instructionController.SetDefaultInstructions(gameState.GetDefaultPageFlips(currentPage));
        }

        else if (gameState.pageRounds[currentPage] == -1)
        {
            instructionController.SetIframeInstructions();
        }
    }

    /// <summary>
    /// Pages with a round value of zero or less get a full shuffle of their rankings. Other pages
    /// reuse the ranking stored for the last instance of the same question.
    /// </summary>
    List<string> GetPageOrder(int pageID)
    {

        if (gameState.pageRounds[pageID] <= 0)
        {
            return RandomizeOrder(gameState.pageRankings[pageID], gameState.pageRankings[pageID].Count);//do not limit the amount of movement from the original order.
        }
        else
        {
            int lastRound = gameState.FindLastInstanceOfQuestion(pageID);//find the last instance of this question
            return gameState.pageRankings[lastRound];
        }

    }

    private void PlayFlipSound()
    {
        // Uses the shared audio source found in Init.
        audioSource.PlayOneShot(flipSound);
    }

    public delegate void ToggleDarkMode(bool darkMode);
    /// <summary>
    /// Static, so subscribers hear toggles from whichever instance raises the event.
    /// </summary>
    public static event ToggleDarkMode OnToggleDarkMode;
    public void PressDarkModeButton()
    {
        darkMode = !darkMode;
        RefreshDarkMode();
    }
    public void RefreshDarkMode()
    {
        // The null check covers the case where nothing has subscribed yet.
        if (OnToggleDarkMode != null)
        {
            OnToggleDarkMode(darkMode);
        }
    }
}
