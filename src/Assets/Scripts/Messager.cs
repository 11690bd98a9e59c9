/*
 * Wraps user login, ranking and confidence data in Mirror network messages and sends them from the
 * client to the server, logging each one after sending. NewNetworkManager registers the server
 * handlers for the ranking and confidence messages.
 */
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

using Mirror;

public class Messager : MonoBehaviour
{
    GameStateInterface gameState;


    public struct UserLoginMessage : NetworkMessage
    {
        public User user;
    }

    public struct RankingMessage : NetworkMessage
    {
        public QuestionResponse qResponse;
    }

    /// <summary>
    /// Round and user travel with the values so that the server can build a ConfidenceResponse.
    /// </summary>
    public struct ConfidenceMessage : NetworkMessage
    {
        public List<float> confidence;
        public User user;
        public int round;
    }

    public void SendUserLogin(User u){
        UserLoginMessage userMessage = new UserLoginMessage(){user = u};

        NetworkClient.Send(userMessage);
        Debug.Log(string.Format("UserLogin sent: {0}", userMessage));
    }

    public void SendRanking(QuestionResponse qR){
        RankingMessage rankingMessage = new RankingMessage{qResponse = qR};

        NetworkClient.Send(rankingMessage);
        Debug.Log(string.Format("RankingMessage sent: {0}", rankingMessage));
    }

    public void SendConfidence(List<float> _confidence, User user, int round){
        ConfidenceMessage confidenceMsg = new ConfidenceMessage{confidence = _confidence, user = user, round = round};

        NetworkClient.Send(confidenceMsg);
        Debug.Log(string.Format("ConfidenceMessage sent: {0}", confidenceMsg));
    }
}
