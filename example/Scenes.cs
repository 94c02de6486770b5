// Example host: builds in code the scenes and prefabs that the client scripts expect, as an inspector would.
using System;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    public static readonly string[] Avatars = { "NetCharacterController", "JMNetCharacterController", "PlayerNetwork" };
    public static string Avatar = Avatars[0];

    // What the commands reach into; a destroyed object compares equal to null.
    public static VideoPlayer Video;
    public static LoginManager Login;
    public static TMP_InputField Email;
    public static TMP_InputField Password;
    public static Transform WorldList;
    public static ObjectEditor Editor;
    public static GameObject PlayerPrefab;
    private static GameObject optionPrefab;
    private static GameObject uiPrefab;
    private static GameObject primPrefab;
    private static GameObject modelPrefab;

    public static void Register(string avatar)
    {
        if (Array.IndexOf(Avatars, avatar) < 0)
        {
            throw new ArgumentException("unknown avatar " + avatar + "; one of " + string.Join(", ", Avatars));
        }
        Avatar = avatar;
        PlayerPrefab = optionPrefab = uiPrefab = primPrefab = modelPrefab = null;
        EngineLoop.RegisterScene("Init", BuildInit);
        EngineLoop.RegisterScene("Bootstrap", BuildBootstrap);
        EngineLoop.RegisterScene("Onboarding", BuildOnboarding);
        EngineLoop.RegisterScene("Lobby", BuildLobby);
        EngineLoop.RegisterScene("World", BuildWorld);
    }

    // A root object is made inactive before it gets components; a child stays inactive through its root.
    private static GameObject Obj(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
        }
        else
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    private static TMP_Text Text(Transform parent, string name, string text)
    {
        TMP_Text t = Obj(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    private static GameObject Panel(Transform parent, string name, string text)
    {
        GameObject go = Obj(name, parent);
        if (text != null)
        {
            go.AddComponent<TextMeshProUGUI>().text = text;
        }
        return go;
    }

    private static GameObject Prefab(ref GameObject slot, Func<GameObject> build)
    {
        if (slot == null)
        {
            slot = build();
            EngineLoop.RegisterPrefab(slot, build);
        }
        return slot;
    }

    // Sets serialized fields by name: target, field, value, field, value...
    private static void Set(object target, params object[] fieldsAndValues)
    {
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
        {
            EngineLoop.Set(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        }
    }

    private static InputActionReference Key(string name, string binding)
    {
        return InputActionReference.Create(new InputAction(name, binding: binding));
    }

    private static void BuildInit()
    {
        GameObject go = Obj("Init");
        go.AddComponent<Init>();
        go.SetActive(true);
    }

    private static void BuildBootstrap()
    {
        GameObject go = Obj("Services");
        go.AddComponent<Services>();
        Set(go.GetComponent<BackendService>(), "pinging", true, "period", 2L);
        Set(go.GetComponent<InputService>(), "deleteObject", Key("deleteObject", "<Keyboard>/delete"),
            "toggleCreateMode", Key("toggleCreateMode", "<Keyboard>/c"), "toggleEditMode", Key("toggleEditMode", "<Keyboard>/e"),
            "objectTranslateRight", Key("objectTranslateRight", "<Keyboard>/rightArrow"),
            "objectTranslateLeft", Key("objectTranslateLeft", "<Keyboard>/leftArrow"));
        NetworkManager net = go.GetComponent<NetworkManager>();
        net.NetworkConfig.NetworkTransport = go.AddComponent<UnityTransport>();
        net.NetworkConfig.PlayerPrefab = Prefab(ref PlayerPrefab, BuildPlayer);
        net.OnClientConnectedCallback += id =>
        {
            if (id == net.LocalClientId)
            {
                SceneManager.LoadScene("World");
            }
        };
        go.SetActive(true);

        GameObject boot = Obj("AppBootstrap");
        GameObject ui = Panel(boot.transform, "BootstrapUI", "");
        ui.SetActive(false);
        Set(boot.AddComponent<AppBootstrap>(), "ui", ui, "text", ui.GetComponent<TMP_Text>());
        boot.SetActive(true);
    }

    private static void BuildOnboarding()
    {
        GameObject go = Obj("Onboarding");
        GameObject entry = Panel(go.transform, "EntryPointUI", "Connecting...");
        GameObject login = Panel(go.transform, "LoginUI", null);
        GameObject down = Panel(go.transform, "ServiceUnavailableUI", "The service is unavailable. Please try again later.");
        Video = Obj("BackgroundVideo", go.transform).AddComponent<VideoPlayer>();
        Set(go.AddComponent<OnboardingManager>(), "EntryPointUI", entry, "LoginUI", login, "ServiceUnavailableUI", down, "BackgroundVideo", Video);
        Email = Obj("Email", login.transform).AddComponent<TMP_InputField>();
        Password = Obj("Password", login.transform).AddComponent<TMP_InputField>();
        Login = go.AddComponent<LoginManager>();
        Set(Login, "messageText", Text(login.transform, "Message", ""), "inputFieldEmail", Email, "inputFieldPassword", Password,
            "txtMessage", Text(login.transform, "Status", ""), "afterLogin", "Lobby");
        go.SetActive(true);
    }

    private static void BuildLobby()
    {
        GameObject list = Obj("WorldList");
        list.AddComponent<RectTransform>();
        list.AddComponent<VerticalLayoutGroup>();
        Set(list.AddComponent<WorldListController>(), "worldOptionPrefab", Prefab(ref optionPrefab, BuildOption).GetComponent<WorldOptionController>());
        WorldList = list.transform;

        GameObject news = Obj("News");
        news.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 300f);
        news.AddComponent<NewsItemsTemp>();
        list.SetActive(true);
        news.SetActive(true);
    }

    private static GameObject BuildOption()
    {
        GameObject go = Obj("WorldOption");
        go.AddComponent<RectTransform>();
        go.AddComponent<Image>().color = new Color(0.3529412f, 0.3529412f, 0.3921569f, 0.5f);
        go.AddComponent<EventTrigger>();
        Set(go.AddComponent<WorldOptionController>(), "worldName", Text(go.transform, "Name", ""), "worldDescription", Text(go.transform, "Description", ""));
        return go;
    }

    private static void BuildWorld()
    {
        // The camera waits on a rig at the origin until an avatar controller takes it.
        GameObject rig = Obj("CameraRig");
        GameObject cam = Obj("Main Camera", rig.transform);
        cam.tag = "MainCamera";
        cam.transform.localPosition = new Vector3(0f, 3f, -3f);
        cam.transform.localEulerAngles = new Vector3(20f, 0f, 0f);
        cam.AddComponent<Camera>();
        GameObject events = Obj("EventSystem");
        events.AddComponent<EventSystem>();

        GameObject editor = Obj("ObjectEditor");
        editor.AddComponent<NetworkObject>();
        Editor = editor.AddComponent<ObjectEditor>();
        Set(Editor, "primObjectPrefab", Prefab(ref primPrefab, BuildPrim), "modelObjectPrefab", Prefab(ref modelPrefab, BuildModel));

        GameObject boot = Obj("WorldBootstrap");
        Set(boot.AddComponent<WorldBootstrap>(), "worldClientUIManagerPrefab", Prefab(ref uiPrefab, BuildWorldUI).GetComponent<WorldClientUIManager>(),
            "objectEditor", Editor);

        rig.SetActive(true);
        events.SetActive(true);
        editor.SetActive(true);
        boot.SetActive(true);
    }

    private static GameObject BuildWorldUI()
    {
        GameObject go = Obj("WorldClientUI");
        GameObject create = Panel(go.transform, "CreatePanel", "Create: a prim or a model");
        GameObject edit = Panel(go.transform, "EditPanel", null);
        create.SetActive(false);
        edit.SetActive(false);
        Set(go.AddComponent<WorldClientUIManager>(), "createPanel", create, "editPanel", edit, "editTargetName", Text(edit.transform, "TargetName", ""));
        return go;
    }

    private static GameObject BuildPrim()
    {
        GameObject go = Obj("PrimObject");
        go.AddComponent<NetworkObject>();
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.AddComponent<AudioSource>();
        go.AddComponent<PrimObject>();
        return go;
    }

    private static GameObject BuildModel()
    {
        GameObject go = Obj("ModelObject");
        go.AddComponent<NetworkObject>();
        go.AddComponent<AudioSource>();
        go.AddComponent<ModelObject>();
        return go;
    }

    private static GameObject BuildPlayer()
    {
        GameObject go = Obj("Player");
        go.AddComponent<NetworkObject>();
        go.AddComponent<ClientNetworkTransform>();
        go.AddComponent<PlayerVars>();
        Animator animator = go.AddComponent<Animator>();
        GameObject body = Obj("Skin", go.transform);
        body.transform.localPosition = new Vector3(0f, 1f, 0f);
        body.AddComponent<MeshFilter>().mesh = Resources.GetBuiltinResource<Mesh>("Capsule.fbx");
        MeshRenderer skin = body.AddComponent<MeshRenderer>();
        TMP_Text alias = Text(go.transform, "Alias", "");
        alias.transform.localPosition = new Vector3(0f, 2.3f, 0f);
        JMNetPlayeAnimationTrigger wave = go.AddComponent<JMNetPlayeAnimationTrigger>();
        Set(wave, "animator", animator);
        if (Avatar == "JMNetCharacterController")
        {
            VirtualBodyController look = go.AddComponent<VirtualBodyController>();
            Set(look, "skin", skin, "text", alias);
            Set(go.AddComponent<JMNetCharacterController>(), "animator", animator, "speedParam", "vy", "waveGesture", wave, "virtualBodyController", look);
        }
        else if (Avatar == "PlayerNetwork")
        {
            Set(go.AddComponent<PlayerNetwork>(), "animator", animator);
        }
        else
        {
            Set(go.AddComponent<NetCharacterController>(), "skin", skin, "animator", animator, "waveGesture", wave, "text", alias);
        }
        return go;
    }
}
