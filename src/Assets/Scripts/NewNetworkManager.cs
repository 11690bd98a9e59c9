/*
 * A Mirror network manager. On server start it finds or spawns the GameStateInterface, spawns and
 * initializes a DatabaseAccessor, and registers handlers that forward incoming ranking and
 * confidence messages to the game state. It spawns a player object for each connection and tells
 * that client its connection address, or a placeholder when IP capture is off. Most other
 * overrides just call the base class, log, or do nothing.
 */
using UnityEngine;

using Mirror;

using TMPro;

/* New NetworkingSystem */

public class NewNetworkManager : NetworkManager{

    public DatabaseAccessor database;
    public GameStateInterface gameState;


    /* Unity Callbacks */

    public override void OnValidate(){
        base.OnValidate();
    }

    public override void Awake(){
        base.Awake();

        //Makes it modifyable via a project file
        networkAddress = NetworkSettings.instance.ip;
    }

    public override void Start(){
        base.Start();
    }

    public override void LateUpdate(){
        base.LateUpdate();

        // Logs a heartbeat every 10000 frames, which at 60 frames per second is about every 167
        // seconds.
        if (Time.frameCount % 10000 == 0){
            Debug.Log(string.Format("NewNetworkManager is working, {0} seconds in, {1} frames", (int) Time.fixedTime, Time.frameCount));
        }
    }

    public override void OnDestroy(){
        base.OnDestroy();
    }

    /* Server System Callbacks */

    public override void ConfigureHeadlessFrameRate(){
        base.ConfigureHeadlessFrameRate();
    }

    public override void OnApplicationQuit(){
        base.OnApplicationQuit();
    }

    public override void ServerChangeScene(string newSceneName){
        base.ServerChangeScene(newSceneName);
    }

    //Be spammed after ServerChangeScene
    public override void OnServerChangeScene(string newSceneName){
    }

    //Be spammed after ServerChangeScene
    public override void OnServerSceneChanged(string sceneName){
    }

    //Be spammed after ServerChangeScene
    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling){

    }

    //Be spammed after ServerChangeScene
    public override void OnClientSceneChanged(){
        base.OnClientSceneChanged();
    }
    

    public override void OnServerConnect(NetworkConnectionToClient conn){
        Debug.Log(string.Format("New connection to server detected: ID={0}", conn.connectionId));
    }

    public override void OnServerReady(NetworkConnectionToClient conn){
        base.OnServerReady(conn);
        Debug.Log(string.Format("Client called READY: ID={0}", conn.connectionId));
    }


    /* Spawning the Player here */
    public override void OnServerAddPlayer(NetworkConnectionToClient conn){
        Transform startPosition = GetStartPosition();

        // Falls back to the prefab's own position and rotation when no start position is
        // available.
        GameObject player = startPosition != null ?
            Instantiate(playerPrefab, startPosition.position, startPosition.rotation) :
            Instantiate(playerPrefab);

        player.name = $"{playerPrefab.name} [connId={conn.connectionId}] {conn.address}";

        // This registers the object as the connection's player, and it comes first so that the
        // target call below has an owning connection to reach.
        NetworkServer.AddPlayerForConnection(conn, player);

        // The real address is sent only when the session setting enables IP capture.
        player.GetComponent<Player>().TargetLogIP(GameStateInterface.instance.sessionSettings.captureIP ? conn.address : "Not Captured");

        Debug.Log(string.Format("New player connected to Server: ID={0}", conn.connectionId));
    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn){
        Debug.Log(string.Format("Disconnecting player from Server: ID={0}", conn.connectionId));

        // The two logs bracket the base class's disconnect handling.
        base.OnServerDisconnect(conn);

        Debug.Log(string.Format("Player disconnected from Server: ID={0}", conn.connectionId));

    }

    //Callback on server when there is a network error
    public override void OnServerError(NetworkConnectionToClient conn, TransportError error, string reason){
        // The TransportError value is printed under the source label, and the reason under the
        // message label.
        Debug.Log(string.Format("Transport exception detected: \n Connection details: ID={0} \n\n Exception details: \n message: {1}, \n source: {2}", conn.connectionId, reason, error));
    }

    /* Client System Callbacks */

    public override void OnClientConnect(){
        base.OnClientConnect();
    }

    public override void OnClientDisconnect(){
        base.OnClientDisconnect();
    }

    public override void OnClientNotReady() {
    }
    
    public override void OnClientError(TransportError error, string reason){
        Debug.Log(string.Format("Error: {0}, reason: {1}", error, reason));
    }

    /* Unknown Callbacks : Do not spam*/

    public override void OnStartHost(){

    }

    //implemented to start the database and other things
    public override void OnStartServer(){
        // The game state is set up before the handlers are registered, because the handlers
        // forward to it.
        CreateGameStateInterface();
        InitializeDatabaseAccessor();
        RegisterHandlers();
    }

    public override void OnStartClient(){

    }

    public override void OnStopHost(){
        
    }

    public override void OnStopServer(){
        
    }

    public override void OnStopClient(){
        
    }

    void InitializeDatabaseAccessor(){
        // Resources.Load needs the prefab under a Resources folder. Spawn makes the object exist
        // on clients before Init runs.
        GameObject p = (GameObject) Resources.Load ("DatabaseAccessor");
        database = Instantiate(p).GetComponent<DatabaseAccessor>();

        NetworkServer.Spawn(database.gameObject);
        
        Debug.Log(string.Format("Initializing Database Accessor: {0}", database));
        database.Init();
    }

    void CreateGameStateInterface(){
        // An instantiated prefab copy is named with the (Clone) suffix, so an existing copy is
        // reused and not spawned again.
        if (GameObject.Find("GameStateInterface(Clone)") != null){
            Debug.Log("GameStateInterface already created.");
            gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
            return;
        }
        GameObject p = (GameObject) Resources.Load ("GameStateInterface");
        gameState = Instantiate(p).GetComponent<GameStateInterface>();

        NetworkServer.Spawn(gameState.gameObject);

        Debug.Log(string.Format("Created New Game State Interface: {0}", gameState));
    }
    
    void RegisterHandlers(){
        // The true argument makes Mirror accept these messages only from authenticated
        // connections.
        NetworkServer.RegisterHandler<Messager.RankingMessage>(OnServerGetRanking, true);

        NetworkServer.RegisterHandler<Messager.ConfidenceMessage>(OnServerGetConfidence, true);

        Debug.Log(string.Format("Registered Message Handlers on Server"));
    }

    void OnServerGetRanking(NetworkConnection conn, Messager.RankingMessage msg){
        Debug.Log($"Server Received Score from: {conn}\nMessage: {msg.qResponse}, {DebugLogUtils.ListToItemizedString(msg.qResponse.finalList)}");
        AddNewResponseToQuestion(msg.qResponse, conn);
    }

    void AddNewResponseToQuestion(QuestionResponse qR, NetworkConnection con){
        Debug.Log($"AddResponse: server received question respose from user {qR.user}");
        // The sender's connection is passed along with the response.
        gameState.AddResponse(qR, con);
    }

    void OnServerGetConfidence(NetworkConnection conn, Messager.ConfidenceMessage msg){
        Debug.Log($"Server Received Score from: {conn}\nMessage: {msg.confidence}, {DebugLogUtils.ListToItemizedString(msg.confidence)}");
        // The message fields are repackaged into a ConfidenceResponse ordered as round, user,
        // values.
        ConfidenceResponse confidenceResponse = new ConfidenceResponse(msg.round, msg.user, msg.confidence);
        AddNewConfidenceMeasurement(confidenceResponse);
    }

    void AddNewConfidenceMeasurement(ConfidenceResponse confidenceResponse){
        Debug.Log($"AddResponse: server received confidence respose from user {confidenceResponse.user}");
        gameState.AddConfidence(confidenceResponse);
    }
}
