// The engine's part of MindMix: the objects of the Unity scenes and prefabs, built in code with the names and
// fields that the scripts find, read or call. Art is blank: colours and empty sprites.
using System;
using System.Collections.Generic;
using System.IO;
using Mirror;
using Mirror.SimpleWeb;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Vuplex.WebView;

/// <summary>
/// Builds every scene in code in a fixed order. Build registers the prefab templates, makes the
/// network manager, activates it and starts the server, then parks the mode's client builder in
/// pendingClientScene. Update runs that builder once the game state has page settings, and Wake
/// then activates what it made. Objects made with Root start inactive and are switched on together
/// by the next Wake, after all their fields have been wired.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Used both for the tile prefab's rect height and for the spacing of the vertical layout
    /// groups that stack tiles.
    /// </summary>
    public const float TileHeight = 50, TileSpacing = 10;
    /// <summary>
    /// Roots made since the last Wake, still inactive; Wake activates them and empties the list, so
    /// each batch is switched on once.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Client builder still waiting for the server's question set: null in server mode from the
    /// start, and null again once Update has run the builder.
    /// </summary>
    static Action pendingClientScene;

    /// <summary>
    /// Set by Build in every mode but uploader; Uploader makes its own manager without storing it
    /// here.
    /// </summary>
    public static NewNetworkManager Network { get; private set; }
    /// <summary>
    /// True in server and uploader modes at once, and in the client modes only after Update has run
    /// the pending builder.
    /// </summary>
    public static bool ClientSceneBuilt { get { return pendingClientScene == null; } }

    // Builds the mode's scene; client scenes follow once the server holds its question set (see Update).
    public static void Build(string mode)
    {
        // Drops roots left from an earlier Build that were never activated, so they are not
        // switched on by this build's Wake.
        roots.Clear();
        // Prefabs come first because the later steps load "Player", "List Element",
        // "CanvasWebViewPrefab" and "Question Detail View" by name through Resources.Load.
        Prefabs();
        if (mode == "uploader")
        {
            // The uploader activates its own roots and never starts the server, so it returns
            // before the server steps.
            Uploader();
            return;
        }
        // Any other string throws before any network object is made; the prefabs are already
        // registered by then.
        if (mode != "server" && mode != "participant" && mode != "moderator" && mode != "simulator")
            throw new ArgumentException("unknown mode: " + mode);
        Network = NetworkManagerObject();
        // Activates the manager's root before StartServer, so the manager object is live when the
        // server starts.
        Wake();
        Network.StartServer();
        // For example "moderator" selects Moderator; "server" leaves null, so no client scene is
        // built and ClientSceneBuilt is true at once.
        pendingClientScene = mode == "participant" ? Participant : mode == "moderator" ? Moderator : mode == "simulator" ? Simulator : null;
    }

    // Called once a frame by the loop.
    public static void Update()
    {
        // Polled every frame. The builder runs only once a GameStateInterface exists and its
        // pageSettings list holds at least one entry.
        if (pendingClientScene != null && GameStateInterface.instance != null && GameStateInterface.instance.pageSettings.Count > 0)
        {
            Action build = pendingClientScene;
            // Cleared before the call, so the builder runs once. If it throws, it is not retried.
            pendingClientScene = null;
            build();
            // Activates the roots the client builder just created.
            Wake();
        }
    }

    static void Wake()
    {
        // Activates roots in the order they were created.
        foreach (GameObject root in roots)
            root.SetActive(true);
        roots.Clear();
    }

    /// <summary>
    /// Makes a top-level object that stays inactive until the next Wake.
    /// </summary>
    static GameObject Root(string name)
    {
        GameObject g = new GameObject(name);
        g.SetActive(false);
        roots.Add(g);
        return g;
    }

    /// <summary>
    /// Makes a child at local x with a rect centred on its position. For example, width 400 and
    /// height 50 give Rect(-200, -25, 400, 50); the defaults give a zero-size rect at the parent's
    /// origin.
    /// </summary>
    static GameObject Make(Transform parent, string name, float x = 0, float width = 0, float height = 0)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, 0, 0);
        ((RectTransform)g.transform).rect = new Rect(-width / 2, -height / 2, width, height);
        return g;
    }

    static T Child<T>(Transform parent, string name) where T : Component
    {
        // The child sits at the parent's origin with a zero rect.
        return Make(parent, name).AddComponent<T>();
    }

    static TMP_Text Text(Transform parent, string name)
    {
        return Child<TextMeshProUGUI>(parent, name);
    }

    static GameObject Prefab(string name)
    {
        // Registers the template under its name so Resources.Load can find it. It is not a root,
        // so Wake never touches it.
        return Resources.Register(name, new GameObject(name));
    }

    static Color Grey(float v)
    {
        // Equal red, green and blue; for example 0.4 gives a dark grey and 0.5 a mid grey.
        return new Color(v, v, v);
    }

    /// <summary>
    /// Registers every template that later steps load by name. The names here must match the
    /// strings passed to Resources.Load elsewhere in this class.
    /// </summary>
    static void Prefabs()
    {
        GameObject gameState = Prefab("GameStateInterface");
        gameState.AddComponent<NetworkIdentity>();
        gameState.AddComponent<GameStateInterface>();

        GameObject database = Prefab("DatabaseAccessor");
        database.AddComponent<NetworkIdentity>();
        database.AddComponent<DatabaseAccessor>();

        GameObject player = Prefab("Player");
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<Player>();
        player.AddComponent<Messager>();

        // These templates carry only an Image each.
        foreach (string image in new[] { "Arrow", "Tick", "Move Icon", "Progress Point" })
            Prefab(image).AddComponent<Image>();

        GameObject tile = Prefab("List Element");
        // Tagged "Tile" and given a 400 by 50 rect centred on the tile, matching its Background
        // child.
        tile.tag = "Tile";
        ((RectTransform)tile.transform).rect = new Rect(-200, -TileHeight / 2, 400, TileHeight);
        Make(tile.transform, "Background", 0, 400, TileHeight).AddComponent<Image>();
        ListElement element = tile.AddComponent<ListElement>();
        tile.AddComponent<ReorderableListElement>();
        // The Animation lives on the tile root itself, not on a child.
        element.flipAnimations = tile.AddComponent<Animation>();
        element.frontLabel = Text(tile.transform, "Front Label");
        element.backLabel = Text(tile.transform, "Back Label");
        element.frontRank = Text(tile.transform, "Front Rank");
        element.backRank = Text(tile.transform, "Back Rank");
        element.effectLabel = Text(tile.transform, "Effect Label");
        element.arrowParent = (RectTransform)Make(tile.transform, "Arrow Parent").transform;
        element.moveReadout = Child<CanvasGroup>(tile.transform, "Move Readout");
        element.arrowReadout = Text(element.moveReadout.transform, "Arrow Readout");
        element.moveBackground = Child<Image>(element.moveReadout.transform, "Move Background");
        element.arrowImage = Child<Image>(element.moveReadout.transform, "Arrow Image");
        element.foregroundOverlay = Child<Image>(tile.transform, "Foreground Overlay");
        element.upArrowColor = new Color(0.2f, 0.7f, 0.3f);
        element.downArrowColor = new Color(0.8f, 0.3f, 0.2f);
        element.selectedColor = new Color(1, 1, 0.8f);
        element.unselectedColor = Color.white;
        element.errorColor = new Color(1, 0.3f, 0.3f);
        element.movedColor = new Color(0.9f, 0.9f, 1);
        // Art is blank, so the sound is an empty clip.
        element.flipSound = new AudioClip();

        GameObject knob = Prefab("Confidence Slider");
        ((RectTransform)knob.transform).rect = new Rect(-10, -10, 20, 20);
        Knob knobComponent = knob.AddComponent<Knob>();
        knob.AddComponent<Image>();
        knob.AddComponent<MeshCollider>();
        Child<UILineRenderer>(knob.transform, "Line");
        Text(knob.transform, "Rank");
        knobComponent.frozenColor = Grey(0.4f);
        knobComponent.selectedColor = new Color(1, 0.8f, 0.2f);
        knobComponent.normalColor = Color.white;

        Prefab("CanvasWebViewPrefab").AddComponent<CanvasWebViewPrefab>();
        Prefab("AnswerOptionInput").AddComponent<TMP_InputField>();

        GameObject editor = Prefab("Question Editor");
        QuestionEditorController editorController = editor.AddComponent<QuestionEditorController>();
        editorController.title = Child<TMP_InputField>(editor.transform, "Title");
        editorController.numRoundsText = Text(editor.transform, "Rounds Callout");
        editorController.numRoundsSlider = Child<Slider>(editor.transform, "Rounds Slider");
        editorController.iFrameURL = Child<TMP_InputField>(editor.transform, "URL");
        editorController.answerContainer = Make(editor.transform, "Answers");
        editorController.answerContainer.AddComponent<VerticalLayoutGroup>();

        GameObject detail = Prefab("Question Detail View");
        detail.AddComponent<QuestionDetailViewController>().pageSettings = Text(detail.transform, "Page Settings");
        Text(detail.transform, "Question Text");
        Transform details = Make(detail.transform, "Details").transform;
        // Each detail field gets a child named after the field, holding a text named "Value".
        foreach (string field in new[] { "Question ID", "Round ID", "Page", "Responses", "Page Open" })
            Text(Make(details, field).transform, "Value");
    }

    static NewNetworkManager NetworkManagerObject()
    {
        // A root, so the manager and its components stay inactive until the next Wake.
        GameObject g = Root("NetworkManager");
        g.AddComponent<NetworkSettings>();
        g.AddComponent<SimpleWebTransport>();
        NewNetworkManager manager = g.AddComponent<NewNetworkManager>();
        // Needs the "Player" template that Prefabs registered.
        manager.playerPrefab = Resources.Load<GameObject>("Player");
        g.AddComponent<NetworkHUD>();
        return manager;
    }

    /// <summary>
    /// Builds the ranking screen shared by participant and simulator: the list, buttons, counters,
    /// cursor, timer, wait screen, progress bar, follow-up screen and end panel. It also makes the
    /// Audio Source and Main Camera roots, and returns the FlipChartController with all of its
    /// references set.
    /// </summary>
    static FlipChartController QuestionScreen(Transform canvas)
    {
        AudioSource audioSource = Root("Audio Source").AddComponent<AudioSource>();
        Root("Main Camera").AddComponent<Camera>();

        GameObject screen = Make(canvas, "QuestionScreen");
        FlipChartController flipChart = screen.AddComponent<FlipChartController>();
        screen.AddComponent<Animator>();
        GraphicRaycaster raycaster = screen.AddComponent<GraphicRaycaster>();
        Transform s = screen.transform;

        GameObject backgroundObject = Make(s, "Background");
        backgroundObject.AddComponent<Image>();
        DarkModeImageSwitcher background = backgroundObject.AddComponent<DarkModeImageSwitcher>();
        background.lightModeImage = new Sprite { name = "Light Background" };
        background.darkModeImage = new Sprite { name = "Dark Background" };

        flipChart.questionFrontText = Text(s, "Question Text");
        DarkModeColorSwitcher textColor = flipChart.questionFrontText.gameObject.AddComponent<DarkModeColorSwitcher>();
        textColor.lightModeColor = Color.black;
        textColor.darkModeColor = Color.white;

        RoundCounterController roundCounter = Child<RoundCounterController>(s, "Round Counter");
        roundCounter.frontText = Text(roundCounter.transform, "Round");
        roundCounter.questionText = Text(roundCounter.transform, "Question");

        GameObject scrollView = Make(s, "FlipChart Scroll View");
        ((RectTransform)scrollView.transform).rect = new Rect(-250, -850, 500, 900);
        scrollView.AddComponent<ScrollRect>();
        ReorderableList reorderable = scrollView.AddComponent<ReorderableList>();
        scrollView.AddComponent<Image>();
        flipChart.scrollViewTransform = scrollView.transform;
        GameObject content = Make(scrollView.transform, "Content");
        ListController list = content.AddComponent<ListController>();
        content.AddComponent<VerticalLayoutGroup>().spacing = TileSpacing;
        // Each drop on the reorderable list is passed to the list controller's LogMoveNextFrame.
        reorderable.OnElementDropped.AddListener(list.LogMoveNextFrame);
        list.listElementPrefab = Resources.Load<ListElement>("List Element");
        list.enforceFlipLimit = true;
        flipChart.listController = list;

        ButtonController buttons = Child<ButtonController>(s, "Buttons");
        buttons.beginButton = Child<Button>(buttons.transform, "Begin Button");
        buttons.getStartedButton = Child<Button>(buttons.transform, "Get Started Button");
        buttons.submitButton = Child<Button>(buttons.transform, "Submit Button");
        // The undo button sits with the other buttons but belongs to the list controller.
        list.undoButton = Child<Button>(buttons.transform, "Undo Button");
        flipChart.buttonController = buttons;

        InstructionController instructions = Child<InstructionController>(s, "Instructions");
        instructions.topInstructionText = Text(instructions.transform, "Instruction Text");
        instructions.buttonController = buttons;
        instructions.flipChartScrollView = (RectTransform)scrollView.transform;

        CounterController counter = Child<CounterController>(s, "Move Counter");
        counter.flipsRemainingText = Text(counter.transform, "Moves Remaining");
        counter.tickParent = Make(counter.transform, "Ticks");
        counter.onColor = new Color(1, 0.85f, 0.2f);
        counter.offColor = Grey(0.5f);
        counter.textNormal = Color.black;
        counter.textError = new Color(0.8f, 0.1f, 0.1f);
        list.counter = counter;
        // The same counter serves both the list and the flip chart.
        flipChart.arrowCounter = counter;

        GroupCursorController cursor = Child<GroupCursorController>(s, "Group Cursor");
        Make(cursor.transform, "Cursor", 0, 10, 10).AddComponent<Image>();
        cursor.graphicRaycaster = raycaster;
        // Rest and tiles share a band of y (the list sits at y -500 once LoadStart has moved it), so that
        // each trajectory step ends exactly on its goal.
        cursor.restPosition = new Vector3(0, -480, 0);
        // While dragging in gantry mode, the cursor sits 40 units to the left of its target.
        cursor.gantryDraggingOffset = new Vector3(-40, 0, 0);
        cursor.trajectoryQueue.speed = 100;
        cursor.cursorSprite = new Sprite { name = "Cursor" };
        cursor.gantrySprite = new Sprite { name = "Gantry" };
        cursor.gantryOpenSprite = new Sprite { name = "Gantry Open" };
        flipChart.groupCursor = cursor;

        flipChart.timer = Child<TimerController>(s, "Timer");
        flipChart.timer.timerText = Text(flipChart.timer.transform, "Time Left");

        flipChart.waitScreen = Child<WaitScreenController>(s, "Wait Screen");
        flipChart.waitScreen.waitText = Text(flipChart.waitScreen.transform, "Wait Text");
        // The wait screen, follow-up screen and end panel all start hidden.
        flipChart.waitScreen.gameObject.SetActive(false);

        ProgressBarController progress = Child<ProgressBarController>(s, "Progress Bar");
        progress.completedProgress = (RectTransform)Make(progress.transform, "Completed").transform;
        progress.completedProgress.gameObject.AddComponent<Image>();
        // A 600 by 4 line centred on the progress bar.
        progress.progressLine = (RectTransform)Make(progress.transform, "Line", 0, 600, 4).transform;
        progress.finalProgressPoint = Child<Image>(progress.transform, "Final Point");
        progress.completeColor = new Color(0.2f, 0.6f, 1);
        flipChart.progressBar = progress;

        flipChart.iFrameController = Child<IFrameController>(s, "IFrame");
        flipChart.iFrameController.viewResource = Resources.Load<CanvasWebViewPrefab>("CanvasWebViewPrefab");

        flipChart.confirmationPrompt = (RectTransform)Make(s, "Confirm Prompt").transform;
        flipChart.disableUIScreen = Make(s, "Disable UI Screen");

        FollowUpScreenController followUp = Child<FollowUpScreenController>(s, "Follow Up Screen");
        followUp.topQuestionText = Text(followUp.transform, "Top Question");
        followUp.topSlider = Child<Slider>(followUp.transform, "Top Slider");
        followUp.bottomQuestionText = Text(followUp.transform, "Bottom Question");
        followUp.bottomSlider = Child<Slider>(followUp.transform, "Bottom Slider");
        // Both confidence sliders start at the midpoint, 0.5.
        followUp.topSlider.value = followUp.bottomSlider.value = 0.5f;
        followUp.scaledRanking = Child<ScaledRankingController>(followUp.transform, "Scaled Ranking");
        Transform scaled = followUp.scaledRanking.transform;
        followUp.scaledRanking.slideArea = (RectTransform)Make(scaled, "Slide Area", -300).transform;
        // The slide area sits at x -300 and is 10 wide, running from y -300 up to 0.
        followUp.scaledRanking.slideArea.rect = new Rect(-5, -300, 10, 300);
        followUp.scaledRanking.sliderParent = Make(scaled, "Sliders").transform;
        followUp.scaledRanking.minRankingDifference = 0.05f;
        GameObject scaledView = Make(scaled, "Scaled Scroll View");
        scaledView.AddComponent<ReorderableList>();
        GameObject scaledContent = Make(scaledView.transform, "Content");
        ListController scaledList = scaledContent.AddComponent<ListController>();
        scaledContent.AddComponent<VerticalLayoutGroup>().spacing = TileSpacing;
        // The scaled list reuses the main list's tile template.
        scaledList.listElementPrefab = list.listElementPrefab;
        followUp.gameObject.SetActive(false);
        flipChart.followUpScreen = followUp;

        MuteButton mute = Child<MuteButton>(s, "Mute Button");
        mute.unmutedIcon = Child<Image>(mute.transform, "Unmuted Icon");
        mute.mutedIcon = Child<Image>(mute.transform, "Muted Icon");
        mute.audioSource = audioSource;

        flipChart.flipSound = new AudioClip();
        flipChart.exampleQuestion = new QuestionSettings
        {
            text = "Example: rank these from smallest to largest",
            objects = new List<string> { "Sun", "Ant", "Elephant", "Earth", "Cat" },
        };
        // Ant, Cat, Elephant, Earth, Sun is the order the example question expects for its five
        // objects.
        flipChart.exampleQuestionDesiredOrder = new List<string> { "Ant", "Cat", "Elephant", "Earth", "Sun" };

        flipChart.endPanel = Make(canvas, "End Panel");
        // Only the end panel sits outside QuestionScreen, directly on the canvas.
        Text(flipChart.endPanel.transform, "Thanks").text = "Thank you for taking part!";
        flipChart.endPanel.SetActive(false);
        return flipChart;
    }

    static void Participant()
    {
        Transform canvas = Root("Canvas").transform;
        // The title screen is made after the question screen and is given a reference to it.
        FlipChartController flipChart = QuestionScreen(canvas);

        GameObject title = Make(canvas, "Title");
        TitleController titleController = title.AddComponent<TitleController>();
        title.AddComponent<Animator>();
        Child<InputField>(title.transform, "Username Input");
        Child<Button>(title.transform, "Login Button");
        titleController.usernameQuestion = Text(title.transform, "Username Question");
        titleController.usernameQuestion.text = "What should we call you?";
        titleController.flipChart = flipChart;
        titleController.network = Network;
    }

    static void Simulator()
    {
        FlipChartController flipChart = QuestionScreen(Root("Canvas").transform);
        // The simulator hides the ranking screen and drives it through its flipChart reference.
        flipChart.gameObject.SetActive(false);
        PlayerSimulator simulator = Root("Player Simulator").AddComponent<PlayerSimulator>();
        // Sets the simulator's pace to 20 and its secondsToQuit to 120.
        simulator.pagesPerMinute = 20;
        simulator.secondsToQuit = 120;
        simulator.network = Network;
        simulator.flipChart = flipChart;
    }

    static void Moderator()
    {
        GameObject moderatorObject = Root("Moderator");
        ModeratorController moderator = moderatorObject.AddComponent<ModeratorController>();
        moderatorObject.AddComponent<Animator>();
        moderator.network = Network;
        moderator.subheader = Text(moderatorObject.transform, "Subheader");
        moderator.listContentParent = Make(moderatorObject.transform, "Question List").transform;
        moderator.listContentParent.gameObject.AddComponent<VerticalLayoutGroup>();
        // Needs the "Question Detail View" template registered in Prefabs.
        moderator.questionDetailViewPrefab = Resources.Load<GameObject>("Question Detail View");

        Transform panel = Root("Planner Panel").transform;
        GameObject plannerObject = Make(panel, "Session Planner");
        QuestionPlanner planner = plannerObject.AddComponent<QuestionPlanner>();
        planner.moderator = moderator;
        planner.questionContainer = Make(plannerObject.transform, "Questions").transform;
        planner.content = planner.questionContainer.gameObject.AddComponent<VerticalLayoutGroup>();
        planner.numResponseReadout = Text(plannerObject.transform, "Responses Readout");
        planner.responseSlider = Child<Slider>(plannerObject.transform, "Responses Slider");
        planner.captureIPToggle = Child<Toggle>(plannerObject.transform, "Capture IP");
        planner.asynchronousToggle = Child<Toggle>(plannerObject.transform, "Asynchronous");
        planner.usernameToggle = Child<Toggle>(plannerObject.transform, "Require Username");
        // The planner starts new questions from these defaults: 2 rounds and three answers.
        planner.defaultSettings = new QuestionSettings { text = "New question", rounds = 2, objects = new List<string> { "Answer 1", "Answer 2", "Answer 3" } };
    }

    static void Uploader()
    {
        // The manager is built but the server is never started in this mode.
        NetworkManagerObject();
        GameObject database = new GameObject("DatabaseAccessor");
        // The accessor object is made inactive and is not a root, so Wake leaves it inactive.
        database.SetActive(false);
        database.AddComponent<NetworkIdentity>();
        QuestionUploader uploader = Root("Question Uploader").AddComponent<QuestionUploader>();
        uploader.database = database.AddComponent<DatabaseAccessor>();
        // Reads session.json from the app's base directory. A missing file makes File.ReadAllText
        // throw, so Build fails.
        uploader.questionSet = JsonConvert.DeserializeObject<SessionSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "session.json")));
        uploader.uploadNextFrame = true;
        // Activates the manager and uploader roots.
        Wake();
    }
}
