/*
 * Picks the network environment at Awake and configures the connection from it. The environment
 * comes from the buildEnvironment variable or, failing that, from markers in the page URL. That
 * environment then selects the server address and the SimpleWebTransport port, and the address is
 * written into the NewNetworkManager, so both components must sit on this GameObject. A static
 * instance exposes the settings, and prod records whether the environment is PROD.
 */
using UnityEngine;
using Mirror;
using Mirror.SimpleWeb;
using System;

public class NetworkSettings : MonoBehaviour
{
    [Header("Settings")]
    public NetworkContext context;
    public string ip;
    public ushort port;
    public static NetworkSettings instance;
    public string env;
    public bool prod;

    public void Awake()
    {
        instance = this;

        env = Environment.GetEnvironmentVariable("buildEnvironment");

        if (env == null)
        {
            try
            { 
                // The URL checks run in order and the first match wins.
                if (Application.absoluteURL.Contains("prod-"))
                {
                    env = "PROD";
                }
                else if (Application.absoluteURL.Contains("test-"))
                {
                    env = "DEV";
                }
                else if (Application.absoluteURL.Contains("prod2-"))
                {
                    env = "PROD2";
                }
                else
                {
                    // Any other URL falls back to PROD2; the throw only routes control to the
                    // catch for its log line, and env keeps the fallback.
                    env = "PROD2";
                    throw new Exception("URL doesn't contain prod, prod2 or test");
                }

                Debug.Log("FOUND ENV THROUGH URL: " + Application.absoluteURL + ", " + env);
            } 
            catch 
            {
                Debug.Log("COULD NOT FIND ENV: " + Application.absoluteURL + ", " + env);
            }
        }

        prod = (env == "PROD");

        // When env matches none of the three names, for example when the environment variable
        // holds some other value, the inspector context decides instead.
        if(env == "PROD")
        {
            ip = "reverse.example";

            GetComponent<SimpleWebTransport>().port = 7771;

        } else if (env == "PROD2")
        {
            ip = "reverse.example";

            GetComponent<SimpleWebTransport>().port = 7772;

        } else if (env == "DEV")
        {
            ip = "reverse.example";

            GetComponent<SimpleWebTransport>().port = 7770;

        } else if (context == NetworkContext.Development)
        {
            ip = "reverse.example";

            GetComponent<SimpleWebTransport>().port = 7770;

        } else if (context == NetworkContext.Prod)
        {
            ip = "reverse.example";

            GetComponent<SimpleWebTransport>().port = 7771;

        } else if (context == NetworkContext.Prod2)
        {
            ip = "reverse.example";

            GetComponent<SimpleWebTransport>().port = 7772;
        }
        else if (context == NetworkContext.Demo)
        {
            // Demo sets only the address and leaves the transport port as configured.
            ip = "203.0.113.10";
        }

        GetComponent<NewNetworkManager>().networkAddress = ip;
    }

    public void OnEnable()
    {
    }
}
