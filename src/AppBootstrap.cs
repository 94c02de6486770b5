/*
 * Starts service initialization and turns its outcome into either an error screen or the next
 * scene. Start registers this object as a listener on the shared Services instance and then calls
 * Init, and the services report back through the listener methods. Every error callback logs a tag
 * and passes a user-facing message to Fatal. The completion callback turns on connection approval,
 * logs whether three glTF shaders can be found, and loads the Onboarding scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AppBootstrap: MonoBehaviour, Services.ServicesListener
{
    [SerializeField] private GameObject ui;
    [SerializeField] private TMPro.TMP_Text text;

    /// <summary>
    /// Shows the error panel and puts the message in its label. It does not log or exit, so each
    /// caller logs its own tag first.
    /// </summary>
    protected void Fatal(string text, int errorlevel = 0)
    {
        ui.SetActive(true);
        // The parameter named text hides the field, so this.text is needed to reach the label.
        this.text.text = text;
    }

    protected void Awake()
    {
    }

    protected void Start()
    {
        Debug.Log("BOOTSTRAP Start");
        // The listener is added before Init so that any callback raised while Init is still
        // running reaches this object.
        Services.Get().AddListener(this);
        Services.Get().Init();
    }

    public void InitializationStarted()
    {
        Debug.Log("BOOTSTRAP services initialization started");
    }

    public void ConfigError()
    {
        Debug.Log("BOOTSTRAP services initialization config error");
        Fatal("Missing or invalid configuration. Please re-install.");
    }

    public void BackendClientInitError()
    {
        Debug.Log("BOOTSTRAP services initialization backend access error");
        Fatal("Could not initialize the service backend client. Please re-install or contact support.");
    }

    public void BackendAccessError()
    {
        Debug.Log("BOOTSTRAP services initialization backend access error");
        Fatal("Could not reach the service backend. Please try again later.");
    }

    public void VersionError()
    {
        Debug.Log("BOOTSTRAP services initialization version error");
        Fatal("This client version is unsupported. Please download the latest client at http://client-downloads.example:65326.");
    }

    public void WorldInfoError()
    {
        Debug.Log("BOOTSTRAP services initialization version error");
        Fatal("Could not retrieve world information. Please try again later or contact support.");
    }

    public void ServiceInitError(System.Exception ex)
    {
        // Source and message go only to the log. The player sees the generic text below.
        Debug.Log("BOOTSTRAP services initialization error: " + ex.Source + " " + ex.Message);
        Fatal("Initialization error. Please contact support.");
    }

    public void InitializationComplete()
    {
        Debug.Log("BOOTSTRAP services initialization complete");
        Debug.Log("BOOTSTRAP client start");

        // Approval is switched on here, before any client is started from the world list.
        Services.Get().Netcode().NetworkConfig.ConnectionApproval = true;
        // Check that the glTF shaders are available.
        FindShader("glTF/PbrMetallicRoughness");
        FindShader("glTF/PbrSpecularGlossiness");
        FindShader("glTF/Unlit");

        // The scene loads even if a shader lookup returned null, because those results are only
        // logged.
        SceneManager.LoadScene("Onboarding");
    }

    public static void Quit(int code)
    {
        Application.Quit(code);
    }

    protected static Shader FindShader(string shaderName)
    {
        Shader shader = Shader.Find(shaderName);
        if (shader != null) {
            Debug.Log("BOOTSTRAP FINDSHADER found shader " + shaderName + " as " + shader.name);
        } else {
            Debug.Log("BOOTSTRAP FINDSHADER ERROR could not find shader " + shaderName);
        }
        return shader;
    }
}
