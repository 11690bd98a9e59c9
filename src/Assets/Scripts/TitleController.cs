/*
 * Runs the title screen. It starts a network client and waits for GameStateInterface.instance. It
 * then checks once whether a username is required, and logs in straight away if not. Otherwise the
 * submit button is enabled only while the input is non-empty. Submitting builds a User, assigns it
 * to the local player's Networkuser, reveals the flip chart, calls Init then LoadStart, and starts
 * the username-entered animation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TitleController : MonoBehaviour
{
    // Start is called before the first frame update

    public FlipChartController flipChart;
    InputField usernameInput;
    Button submitButton;

    Animator animator;

    public User user;
    public DatabaseAccessor database;
    public NewNetworkManager network;
    public TMP_Text usernameQuestion;

    /// <summary>
    /// Makes sure the auto-login check runs only once.
    /// </summary>
    bool attemptedLogin = false;

    GameStateInterface i;

    void Start()
    {
        animator = GetComponent<Animator>();


        usernameInput = GetComponentInChildren<InputField>();
        submitButton = GetComponentInChildren<Button>();
        submitButton.interactable = false;
        // The flip chart stays hidden until a login completes.
        flipChart.gameObject.SetActive(false);

        network.StartClient();
    }

    void Update()
    {
        if (GameStateInterface.instance != null)
        {
            if (!attemptedLogin)
            {
                if (!GameStateInterface.instance.sessionSettings.requireUsername)
                {
                    OnSubmitUsername(true);
                }
                attemptedLogin = true;
            }

        }
    }

    public void OnUpdateUsername(string username)
    {
        if (username.Length > 0)
        {
            submitButton.interactable = true;
        }
        else
        {
            submitButton.interactable = false;
        }
    }
    public void OnSubmitUsername(bool autoLogin = false)
    {
        user = new User();
        user.AssignUniqueID(network);
        // Copies the IP address already held by the local player's user.
        user.ipAddress = GameStateInterface.instance.localPlayer.user.ipAddress;
        if (autoLogin)
        {
            usernameQuestion.text = "Logging in...";
            // Auto-login has no typed name, so the unique ID is used as the username.
            user.username = user.uniqueID;
        }
        else
        {
            usernameQuestion.text = "Welcome, " + usernameInput.text + ".";
            user.username = usernameInput.text;
        }

        GameStateInterface.instance.localPlayer.Networkuser = user;
        flipChart.gameObject.SetActive(true);
        flipChart.Init();
        flipChart.LoadStart();

        animator.SetBool("Username Entered", true);


    }

}
