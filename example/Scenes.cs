// Part of the host: builds the lobby (level 0) and the match (level 1) in code, as the game's Unity
// scenes would hold them, with every public field wired before Awake. The art is blank.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builders for the two levels, handed to Engine by index.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Only the names are set: MakePlayer turns each into an empty AnimationClip on every player's
    /// Animator.
    /// </summary>
    private static readonly string[] Clips =
    {
        "idle2", "toss2", "serve2", "forehand2", "backhand2", "forehand_run2", "forehand_run_back2", "backhand_run2",
        "backhand_run_back2", "left_look2", "right_look2", "left_lose2", "right_lose2", "win2"
    };

    /// <summary>The finger's swipe, from the setting TENNIS_SWIPE ("dx,dy").</summary>
    public static Vector2 Swipe = new Vector2(40, 240);

    /// <summary>
    /// Program.Main calls this before Application.LoadLevel(0).
    /// </summary>
    public static void Register()
    {
        // Level 0 is what Program.Main and RealTimeCommunicator.Disconnect load.
        Engine.RegisterScene(0, BuildLobby);
        // Level 1 is what PotManager.LoadMatch loads, three seconds after the stake is saved.
        Engine.RegisterScene(1, BuildMatch);
    }

    /// <summary>
    /// Without a parent the object stays at the root.
    /// </summary>
    private static GameObject Make(string name, Transform parent = null)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent;
        return g;
    }

    /// <summary>
    /// A child Text that PotManager or WinLooseManager is handed to write into later.
    /// </summary>
    private static Text Label(string name, Transform parent, string text)
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// StartGame passes the names MainMenu, ConnectionLost and WinLooseScreen to
    /// WindowManager.ShowWindow, so those window names must match these strings.
    /// </summary>
    private static GameObject Window(string name, string title)
    {
        GameObject window = Make(name);
        // Starts hidden, so no window shows until one is picked.
        window.SetActive(false);
        Label(name + "Title", window.transform, title);
        return window;
    }

    public static void BuildLobby()
    {
        // The titles list the typed commands that Program.Command accepts.
        GameObject menu = Window("MainMenu", "Main menu: play, buy <itemId>, quit");
        GameObject loading = Window("LoadingCanvas", "Loading...");
        GameObject pot = Window("CoinsInThePot", "Coins in the pot");
        PotManager potManager = pot.AddComponent<PotManager>();
        potManager.potText = Label("Pot", pot.transform, "");
        potManager.myNameText = Label("MyName", pot.transform, "");
        potManager.oppNameText = Label("OppName", pot.transform, "");
        // PotManager.UpdateCanvas starts LoadAvatar on both of these images.
        potManager.myAvatar = Make("MyAvatar", pot.transform).AddComponent<RawImage>().gameObject.AddComponent<LoadAvatarImage>();
        potManager.oppAvatar = Make("OppAvatar", pot.transform).AddComponent<RawImage>().gameObject.AddComponent<LoadAvatarImage>();
        potManager.oppAvatar.loadOpponent = true;
        GameObject result = Window("WinLooseScreen", "Match result");
        result.AddComponent<WinLooseManager>().resultText = Label("Result", result.transform, "");
        GameObject lost = Window("ConnectionLost", "Connection lost: ok");

        GameObject lobby = Make("Lobby");
        lobby.AddComponent<WindowManager>().windows = new[] { menu, loading, pot, result, lost };
        StartGame startGame = lobby.AddComponent<StartGame>();
        // ConnectionLostHandler sits on the same object as GoToGame because Program.Command's "ok"
        // reaches it through play.GetComponent.
        lobby.AddComponent<ConnectionLostHandler>().StartGameScript = startGame;
        // Program.Command finds GoToGame with FindObjectOfType; without it every command but quit
        // prints "not in the lobby".
        lobby.AddComponent<GoToGame>().CoinsPotCanvas = pot;
        Make("Coins").AddComponent<Text>().gameObject.AddComponent<CoinsCounter>();
        Make("Timer").AddComponent<Text>().gameObject.AddComponent<Timer>();
        // Program.Command's "buy" finds this MarketOption and sets its itemId before buyItem.
        Make("Store").AddComponent<MarketOption>();
    }

    /// <summary>
    /// The position is the centre and the scale the full size, which BoxBody halves to get its
    /// corners: AdCourt1 at x −5 with length 10 runs from x −10 to 0.
    /// </summary>
    private static GameObject Box(string name, float x, float y, float z, float sizeX, float sizeY, float sizeZ)
    {
        GameObject g = Make(name);
        g.transform.position = new Vector3(x, y, z);
        g.transform.localScale = new Vector3(sizeX, sizeY, sizeZ);
        g.AddComponent<NTransform>();
        g.AddComponent<BoxBody>();
        g.AddComponent<MeshRenderer>().material.color = new Color(0.2f, 0.5f, 0.2f);
        return g;
    }

    /// <summary>
    /// Side 1 is at negative x. The court is 39 long and 13.3 wide, the ball's full-court speed
    /// TennisBall.SLOW. Each half is a service box 10 long and an inner court 9.4 long (with half
    /// the ball, courtLength is 39). A side's ad box lies on the z side that has the sign of its x.
    /// The service boxes come first, so a ball on the service line is in.
    /// </summary>
    public static void BuildMatch()
    {
        // Made first, but its ball and players are filled in at the end, once they exist.
        Finger finger = Make("Finger").AddComponent<Finger>();
        finger.swipe = Swipe;

        GameObject ad1 = Box("AdCourt1", -5, 0, -3.325f, 10, 0.2f, 6.65f);
        GameObject deuce1 = Box("DueceCourt1", -5, 0, 3.325f, 10, 0.2f, 6.65f);
        GameObject ad2 = Box("AdCourt2", 5, 0, 3.325f, 10, 0.2f, 6.65f);
        GameObject deuce2 = Box("DueceCourt2", 5, 0, -3.325f, 10, 0.2f, 6.65f);
        // Inner courts span x 10 to 19.4 on each side (14.7 ± 4.7), meeting the service boxes at x
        // ±10.
        GameObject inner1 = Box("InnerCourt1", -14.7f, 0, 0, 9.4f, 0.2f, 13.3f);
        GameObject inner2 = Box("InnerCourt2", 14.7f, 0, 0, 9.4f, 0.2f, 13.3f);
        // End strips cover x ±19.4 to ±29.4 and side strips cover z ±6.65 to ±16.65.
        // Match.outerCourt1..4 take them in this array order.
        GameObject[] outer =
        {
            Box("OuterCourt1", 24.4f, 0, 0, 10, 0.2f, 33.3f), Box("OuterCourt2", -24.4f, 0, 0, 10, 0.2f, 33.3f),
            Box("OuterCourt3", 0, 0, 11.65f, 38.8f, 0.2f, 10), Box("OuterCourt4", 0, 0, -11.65f, 38.8f, 0.2f, 10)
        };
        // 14.3 wide, so 0.5 past each sideline, and 1.2 tall from the ground (centre 0.6).
        GameObject net = Box("Net", 0, 0.6f, 0, 0.2f, 1.2f, 14.3f);
        // Walls lie just past the outer strips, and their lengths close the corners: 37.3 covers z
        // ±18.65 and 62.8 covers x ±31.4. Nothing holds them, so they count only through
        // CollisionDetector, which gathers every BoxBody.
        Box("WallRight", 30.4f, 5, 0, 2, 10, 37.3f);
        Box("WallLeft", -30.4f, 5, 0, 2, 10, 37.3f);
        Box("WallUp", 0, 5, 17.65f, 62.8f, 10, 2);
        Box("WallDown", 0, 5, -17.65f, 62.8f, 10, 2);

        // Each player is given its own inner court and service boxes first, then the opponent's
        // boxes as deuce2 and ad2.
        Player player1 = MakePlayer("Player1", -19.5f, inner1, deuce1, ad1, deuce2, ad2);
        Player player2 = MakePlayer("Player2", 19.5f, inner2, deuce2, ad2, deuce1, ad1);
        // Linked both ways.
        player1.opponent = player2;
        player2.opponent = player1;

        GameObject ballObject = Make("Ball");
        // Starts 4 above the net. A diameter of 0.2 gives SphereBody a radius of 0.1.
        ballObject.transform.position = new Vector3(0, 4, 0);
        ballObject.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        ballObject.AddComponent<NTransform>();
        ballObject.AddComponent<SphereBody>();
        // The ball's rules step before it moves, so a bounce turns it before it goes on down.
        TennisBall ball = ballObject.AddComponent<TennisBall>();
        ballObject.AddComponent<NDynamics>();
        ballObject.AddComponent<AudioSource>();
        ballObject.AddComponent<MeshRenderer>();
        Make("Trail", ballObject.transform).AddComponent<TrailRenderer>();

        GameObject matchObject = Make("Match");
        Match match = matchObject.AddComponent<Match>();
        Colorizer colorizer = Make("Stadium").AddComponent<Colorizer>();
        // ColorCourt picks levelColors[(level − 1) % 3], so level 4 uses the first colour again.
        colorizer.surfaces = new Renderer[] { colorizer.gameObject.AddComponent<MeshRenderer>() };
        colorizer.levelColors = new[] { new Color(0.3f, 0.6f, 0.9f), new Color(0.8f, 0.4f, 0.2f), new Color(0.5f, 0.2f, 0.6f) };
        InfoMessage info = Make("InfoMessage").AddComponent<TextMesh>().gameObject.AddComponent<InfoMessage>();
        Make("ScoreMaster").AddComponent<TextMesh>();
        Make("ScoreSlave").AddComponent<TextMesh>();
        Make("ScoreCounter").AddComponent<ScoreCounter>();
        foreach (Player player in new[] { player1, player2 })
        {
            // Score1 and Score2 come from the last character of Player1 and Player2.
            Score board = Make("Score" + player.name.Last()).AddComponent<TextMesh>().gameObject.AddComponent<Score>();
            board.ball = ball;
            board.player = player;
        }
        // Both cameras are tagged MainCamera, but only Camera1 and its AudioListener start
        // enabled.
        for (int i = 1; i <= 2; i++)
        {
            GameObject camera = Make("Camera" + i);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>().enabled = i == 1;
            camera.AddComponent<AudioListener>().enabled = i == 1;
        }

        ball.net = net;
        ball.player1 = player1;
        ball.player2 = player2;
        ball.match = match;
        foreach (Player player in new[] { player1, player2 })
        {
            player.ball = ball;
            player.match = match;
        }
        match.ball = ball;
        match.infoMessage = info;
        match.courtColorizer = colorizer;
        // Player2 serves first, to Player1.
        match.server = player2;
        match.receiver = player1;
        match.net = net;
        match.outerCourt1 = outer[0];
        match.outerCourt2 = outer[1];
        match.outerCourt3 = outer[2];
        match.outerCourt4 = outer[3];
        match.innerCourt1 = inner1;
        match.innerCourt2 = inner2;
        match.AdCourt1 = ad1;
        match.status = Make("Status").AddComponent<MeshRenderer>().gameObject;
        // Controller.UserPlayer takes masterPlayer when isMaster and slavePlayer otherwise, so the
        // master plays Player1.
        match.masterPlayer = player1.gameObject;
        match.slavePlayer = player2.gameObject;

        GameObject lockStep = Make("LockStep");
        // Its GameManager is the Match object. RealTimeCommunicator relies on panicTime to end a
        // match when actions stop arriving.
        LockStepReactor reactor = lockStep.AddComponent<LockStepReactor>();
        reactor.defaultSyncWindow = 5;
        reactor.panicTime = 5;
        reactor.GameManager = matchObject;
        // Controller.Awake sets Instance and drops the recorded user actions, so each match
        // records user input afresh while network actions are kept.
        lockStep.AddComponent<Controller>();

        // Wired last, once the ball and both players exist.
        finger.ball = ball;
        finger.players = new[] { player1, player2 };
    }

    private static Player MakePlayer(string name, float x, GameObject inner, GameObject deuce, GameObject ad, GameObject deuce2, GameObject ad2)
    {
        // A 1×3×1 box centred at y 1.5, so it stands on y 0. At x ±19.5 it is 0.1 behind the
        // baseline at 19.4.
        GameObject body = Box(name, x, 1.5f, 0, 1, 3, 1);
        PlayerLevel level = body.AddComponent<PlayerLevel>();
        level.level = SceneData.matchLevel;
        Player player = body.AddComponent<Player>();
        player.level = level;
        player.innerCourt = inner;
        player.dueceCourt = deuce;
        player.adCourt = ad;
        player.deuceCourt2 = deuce2;
        player.adCourt2 = ad2;

        // A child holds the Animator and PlayerAnimation. The player and its animation point at
        // each other.
        GameObject model = Make(name + "Model", body.transform);
        Animator animator = model.AddComponent<Animator>();
        animator.runtimeAnimatorController.animationClips = Clips.Select(c => new AnimationClip { name = c }).ToArray();
        // Speed parameters start at 1.
        animator.SetFloat("BasicForehandSpeed", 1);
        animator.SetFloat("BasicBackhandSpeed", 1);
        animator.SetFloat("LookSpeed", 1);
        PlayerAnimation animation = model.AddComponent<PlayerAnimation>();
        animation.player = player;
        player.anim = animation;
        return player;
    }
}
