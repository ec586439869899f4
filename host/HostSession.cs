/*
 * Runs the plug-in without the game. It builds a networked world of game objects inside one
 * process, starts Crucible and the plug-in, then drives them with typed commands and simulated
 * frames. Command methods are found by reflection through HostCommandAttribute and receive the
 * words after the command name. Every public entry point routes console output through Capture, so
 * what a step prints comes back as a string. The constructor does the whole start-up, and Stop
 * tears everything down only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Splatform;
using UnityEngine;
using ZalraRia.Cyribex.Crucible;
using Object = UnityEngine.Object;
using Plugin = ZalraRia.Threshold.Runtime.Plugin;

namespace ZalraRia.Threshold.Host;

/// <summary>Marks a host command: the player's action typed as one line.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class HostCommandAttribute(string name, string usage) : Attribute
{
    /// <summary>
    /// This is the first word of a typed line and the key of the command table. Two methods with
    /// the same name would make the constructor's ToDictionary throw.
    /// </summary>
    public string Name { get; } = name;
    public string Usage { get; } = usage;
}

/// <summary>
/// Does the game's and the loader's part: builds a small single-player world (this process is
/// server and player), starts Crucible, then the plug-in as the loader does, and runs frames.
/// Everything printed while it works (the plug-in's log included) is returned as text.
/// </summary>
public sealed partial class HostSession : IDisposable
{
    /// <summary>
    /// Used as this process's ZDOMan session ID. PlayerId is the local player's ID and the part
    /// after the underscore in the platform user ID.
    /// </summary>
    public const long SessionId = 1001;
    public const long PlayerId = 7001;
    /// <summary>
    /// Simulated time per frame, which gives 20 frames for each simulated second.
    /// </summary>
    public const float FrameSeconds = 0.05f;

    private readonly Dictionary<string, (MethodInfo Method, string Usage)> commands;
    private GameObject main;
    private GameObject loader;
    /// <summary>
    /// Set by the first Stop, so any later Stop or Dispose call does nothing.
    /// </summary>
    private bool stopped;

    public HostOptions Options { get; }
    public Plugin Plugin { get; private set; }
    public Player Player { get; private set; }
    public string StartLog { get; }

    public HostSession(HostOptions options)
    {
        Options = options;
        // Collects instance methods that carry HostCommandAttribute, private ones included. Each
        // must take a single string[], because Run invokes it with the remaining words.
        commands = typeof(HostSession).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Select(m => (Method: m, Attribute: m.GetCustomAttribute<HostCommandAttribute>()))
            .Where(c => c.Attribute != null)
            .ToDictionary(c => c.Attribute.Name, c => (c.Method, c.Attribute.Usage));
        // One frame runs after start-up, so the plug-in's first Update is part of StartLog.
        StartLog = Capture(() =>
        {
            BuildWorld();
            StartLoader();
            Frames(1);
        });
    }

    /// <summary>Runs one typed command and returns what the player would see.</summary>
    public string Run(string line) => Capture(() =>
    {
        // Splits on spaces only and drops empty words, so "wait   2" gives ["wait", "2"]. Blank
        // lines and lines that start with # print nothing.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;
        if (!commands.TryGetValue(words[0], out var command))
        {
            // An unknown word prints every command name in sorted order.
            Console.WriteLine("unknown command: " + words[0] + " (" + string.Join(", ", commands.Keys.OrderBy(k => k)) + ")");
            return;
        }
        try
        {
            // Reflection wraps whatever the command throws in TargetInvocationException. Only an
            // inner ArgumentException becomes a usage line; anything else leaves Run after Capture
            // has put the console back.
            command.Method.Invoke(this, new object[] { words.Skip(1).ToArray() });
        }
        catch (TargetInvocationException e) when (e.InnerException is ArgumentException)
        {
            Console.WriteLine(e.InnerException.Message + " (usage: " + words[0] + " " + command.Usage + ")");
        }
    });

    /// <summary>The end of input: the loader's object is destroyed, then the world.</summary>
    public string Stop() => Capture(() =>
    {
        if (stopped)
            return;
        stopped = true;
        // Live is read after the loader's destroy call. The loop leaves out main, so main goes
        // last, after every object found through its ZDO.
        Object.Destroy(loader);
        foreach (GameObject built in Live().Where(go => go != null && go != main))
            Object.Destroy(built);
        Object.Destroy(main);
    });

    public void Dispose() => Stop();

    /// <summary>Runs frames for the given time, as the engine would.</summary>
    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Time advances first. Then every live object gets Update, then all get LateUpdate,
            // and finally Crucible's request client and the input frame run.
            Time.Advance(FrameSeconds);
            // The list is taken once per frame, so objects that appear during this frame's Update
            // are first updated on the next frame.
            List<GameObject> live = Live();
            foreach (GameObject go in live.Where(go => go != null))
                go.SendMessage("Update");
            foreach (GameObject go in live.Where(go => go != null))
                go.SendMessage("LateUpdate");
            ZalraRia.Cyribex.Crucible.Plugin.RequestClient?.Update();
            Input.NextFrame();
        }
    }

    [HostCommand("wait", "<seconds>")]
    private void Wait(string[] args)
    {
        // Seconds round up to whole frames, with at least one. For example, 0.12 gives ceil(2.4) =
        // 3 frames, and 0 gives 1.
        Frames(Math.Max(1, (int)Math.Ceiling(Seconds(args, 0) / FrameSeconds)));
    }

    [HostCommand("show", "")]
    private void Show(string[] args)
    {
        // Prints in a fixed order: centre message, notices, open windows, large-map panels, the
        // map, then the player's place and surroundings.
        if (MessageHud.instance != null && MessageHud.instance.m_centerMessage.Length > 0)
            Console.WriteLine("message: " + MessageHud.instance.m_centerMessage);
        foreach (var notice in ZalraRia.Cyribex.Crucible.UI.KitNotices.Shown)
            Console.WriteLine("notice: " + notice.Text);
        foreach (var window in ZalraRia.Cyribex.Crucible.UI.KitWindow.All.Where(w => w.IsOpen))
        {
            Console.WriteLine("window " + window.Id + ":");
            foreach (string shown in Shown(window.transform))
                Console.WriteLine("  " + shown);
        }
        foreach (Transform panel in MapPanels())
        {
            Console.WriteLine("on the large map, " + panel.name + ":");
            foreach (string shown in Shown(panel))
                Console.WriteLine("  " + shown);
        }
        ShowMap();
        if (Player != null)
        {
            Console.WriteLine("player at " + Spot(Player.transform.position));
            ShowAround();
        }
    }

    // The texts and buttons of an open window, top to bottom; a button shows as [label].
    private static IEnumerable<string> Shown(Transform under)
    {
        // Walks children in sibling order and skips inactive ones together with their subtrees. A
        // button prints only its first child text in brackets, empty if there is none, and is not
        // walked further. A text prints only when it is nonempty, and its children are still
        // walked.
        for (int i = 0; i < under.childCount; i++)
        {
            Transform child = under.GetChild(i);
            if (!child.gameObject.activeSelf)
                continue;
            var button = child.GetComponent<UnityEngine.UI.Button>();
            var text = child.GetComponent<TMPro.TMP_Text>();
            if (button != null)
            {
                yield return "[" + (button.GetComponentInChildren<TMPro.TMP_Text>()?.text ?? "") + "]";
                continue;
            }
            if (text != null && !string.IsNullOrEmpty(text.text))
                yield return text.text;
            foreach (string below in Shown(child))
                yield return below;
        }
    }

    private static float Seconds(string[] args, int index)
    {
        // Parses with the invariant culture, so "2.5" works in any locale. Missing, unparseable or
        // negative input throws ArgumentException, which Run turns into a usage line.
        if (args.Length <= index || !float.TryParse(args[index], System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out float seconds) || seconds < 0f)
            throw new ArgumentException("a number of seconds is needed");
        return seconds;
    }

    private void BuildWorld()
    {
        // The new objects are not kept in fields; later code reaches them through ZDOMan.instance
        // and ZRoutedRpc.instance.
        new ZDOMan(SessionId);
        new ZRoutedRpc(!Options.Client);
        main = new GameObject("_GameMain");
        // main stays inactive while its components are added and the prefab list is filled, and is
        // switched on only afterwards. In Unity, components of an inactive object wait for
        // activation before their Awake runs.
        main.SetActive(false);
        var net = main.AddComponent<ZNet>();
        // Client mode makes this process a non-server ZNet and ZRoutedRpc. Headless marks it
        // dedicated and skips every HUD, map and player object below.
        net.m_isServer = !Options.Client;
        JoinServer(net);
        net.m_isDedicated = Options.Headless;
        net.m_worldUID = 4242;
        var scene = main.AddComponent<ZNetScene>();
        main.AddComponent<ZoneSystem>();
        main.AddComponent<Game>();
        main.AddComponent<RandEventSystem>();
        main.AddComponent<ObjectDB>();
        if (!Options.Headless)
        {
            LargeMap(MapImages(main.AddComponent<Minimap>()));
            LoadingScreen(main.AddComponent<Hud>());
            main.AddComponent<InventoryGui>();
            main.AddComponent<MessageHud>();
            main.AddComponent<TextInput>();
            main.AddComponent<UnityEngine.EventSystems.EventSystem>();
        }
        // Both built-in portal prefabs are added, and only the last one, portal_stone, allows all
        // items.
        foreach (string portal in new[] { "portal_wood", "portal_stone" })
            scene.m_prefabs.Add(PortalPrefab(portal));
        scene.m_prefabs.Last().GetComponent<TeleportWorld>().m_allowAllItems = true;
        scene.m_prefabs.Add(Ward());
        // Portal prefabs another mod adds, under their own names.
        scene.m_prefabs.AddRange(Options.PortalPrefabs.Select(PortalPrefab));
        main.SetActive(true);
        SeaWorld();
        if (Options.Headless)
            return;
        // The body stays inactive until both ZNetView and Player are on it. It then becomes the
        // local player that CrewJump and SeaGateGrant read through Player.m_localPlayer.
        var body = new GameObject("Player");
        body.SetActive(false);
        body.AddComponent<ZNetView>();
        Player = body.AddComponent<Player>();
        body.SetActive(true);
        Player.SetPlayerID(PlayerId, "Wanderer");
        Player.m_localPlayer = Player;
        // HostPlatform splits this string at the underscore into a platform part and a user part.
        PlatformManager.DistributionPlatform = new HostPlatform("Steam_" + PlayerId);
    }

    // A prefab: an object the scene copies from, with a network view and the given parts; as in the
    // game, a prefab's view takes no ZDO.
    private static GameObject Prefab(string name, params Type[] parts)
    {
        // The flag is on only while this prefab's parts are added and is cleared before returning,
        // so objects built later set up their views as usual.
        ZNetView.m_forceDisableInit = true;
        var prefab = new GameObject(name);
        prefab.AddComponent<ZNetView>();
        foreach (Type part in parts)
            prefab.AddComponent(part);
        ZNetView.m_forceDisableInit = false;
        return prefab;
    }

    // The loader's part: Crucible first, then the plug-in's metadata, its component (Awake), and Start.
    private void StartLoader()
    {
        // Crucible is started in the matching role with the names from ServerWithout, or stopped
        // when CrucibleReady is false. ConnectPlayers then runs against that state.
        CyribexHeadless.AllowsUi = !Options.Headless;
        if (Options.CrucibleReady)
            ZalraRia.Cyribex.Crucible.Plugin.Start(Options.Client ? SessionRole.Client : SessionRole.Host, 1, Options.ServerWithout.ToArray());
        else
            ZalraRia.Cyribex.Crucible.Plugin.Stop();
        ConnectPlayers();
        Directory.CreateDirectory(Options.ConfigFolder);
        // The config folder exists and is the loader's config path before the plug-in component is
        // added.
        Paths.ConfigPath = Options.ConfigFolder;
        // The loader's table is rebuilt. This plug-in comes from its own BepInPlugin attribute,
        // and each name in Plugins gets an entry using that name as GUID and title, with version
        // 1.0.0.
        Chainloader.PluginInfos.Clear();
        var metadata = typeof(Plugin).GetCustomAttribute<BepInPlugin>();
        Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
        foreach (string other in Options.Plugins)
            Chainloader.PluginInfos[other] = new PluginInfo { Metadata = new BepInPlugin(other, other, "1.0.0") };
        loader = new GameObject("BepInEx_Manager");
        // Adding the component runs the plug-in's Awake. Its Instance entry is filled after that,
        // and Start is sent by hand last.
        Plugin = loader.AddComponent<Plugin>();
        Chainloader.PluginInfos[metadata.GUID].Instance = Plugin;
        loader.SendMessage("Start");
    }

    // What the engine updates: the game's main object, the loader's, and every built world object.
    private List<GameObject> Live()
    {
        // main and the loader always come first, followed by the object of every ZDO the scene has
        // an instance for. Distinct drops an object reached twice, and callers skip null entries.
        var live = new List<GameObject> { main, loader };
        if (ZDOMan.instance != null && ZNetScene.instance != null)
            live.AddRange(ZDOMan.instance.m_objectsByID.Values
                .Select(zdo => ZNetScene.instance.FindInstance(zdo))
                .Where(view => view != null)
                .Select(view => view.gameObject));
        return live.Distinct().ToList();
    }

    private static string Capture(Action action)
    {
        // The earlier writer is restored in finally, so an exception from the action still gives
        // the console back. The text printed up to that point is then discarded with the
        // StringWriter.
        TextWriter before = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(before);
        }
        return output.ToString();
    }

    // The local user on the game's platform layer.
    private sealed class HostPlatform(string id) : IDistributionPlatform, IUser
    {
        public IUser LocalUser => this;
        /// <summary>
        /// The ID is split at the underscore, for example "X_7001" gives "X" and "7001". An ID with
        /// no underscore makes the [1] index throw.
        /// </summary>
        public PlatformUserID PlatformUserID { get; } = new PlatformUserID(id.Split('_')[0], id.Split('_')[1]);
    }
}
