using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestionUploader : MonoBehaviour
{
    public DatabaseAccessor database;
    public SessionSettings questionSet;
    /// <summary>
    /// Triggers a single upload on the next Update and then clears itself.
    /// </summary>
    public bool uploadNextFrame;
    // Start is called before the first frame update
    void Start()
    {
        EnableDatabase();
    }

    void EnableDatabase()
    {
        // The object is activated before Init is called.
        database.gameObject.SetActive(true);
        database.Init();
    }

    // Update is called once per frame
    void Update()
    {
        if (uploadNextFrame)
        {
            uploadNextFrame = false;
            database.UploadQuestionSet(questionSet);
        }
    }

}
