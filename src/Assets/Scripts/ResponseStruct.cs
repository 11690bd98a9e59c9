/*
 * Holds a list of question responses, starting empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ResponseStruct
{
    public List<QuestionResponse> responses;
    public ResponseStruct()
    {
        responses = new List<QuestionResponse>();
    }
}
