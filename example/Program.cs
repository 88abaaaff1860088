// The host: does for the game what the Unity player would. It registers the two scenes, loads the
// lobby, runs the frame loop and turns typed commands into the lobby's button presses.
// Settings (environment): TENNIS_SPEED, TENNIS_SWIPE, TENNIS_DATA, TENNIS_PORT, TENNIS_PLAYER_ID,
// TENNIS_PLAYER_NAME, TENNIS_AVATAR, TENNIS_AI_AVATAR (see README).
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Engine.Speed = float.Parse(Setting("TENNIS_SPEED") ?? "1", CultureInfo.InvariantCulture);
        if (Setting("TENNIS_SWIPE") != null)
        {
            string[] swipe = Setting("TENNIS_SWIPE").Split(',');
            Scenes.Swipe = new Vector2(float.Parse(swipe[0], CultureInfo.InvariantCulture), float.Parse(swipe[1], CultureInfo.InvariantCulture));
        }
        SceneData.myName = Setting("TENNIS_PLAYER_NAME") ?? SceneData.myName;
        SceneData.myAvatar = Setting("TENNIS_AVATAR") ?? SceneData.myAvatar;
        SceneData.oppAvatar = Setting("TENNIS_AI_AVATAR") ?? SceneData.oppAvatar;

        Scenes.Register();
        Application.LoadLevel(0);
        new Thread(ReadCommands) { IsBackground = true }.Start();
        Engine.Run();
    }

    private static string Setting(string name)
    {
        return Environment.GetEnvironmentVariable(name);
    }

    private static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0) Engine.Post(() => Command(words));
        }
    }

    /// <summary>The button each command stands for.</summary>
    public static void Command(string[] words)
    {
        GoToGame play = (GoToGame)UnityEngine.Object.FindObjectOfType(typeof(GoToGame));
        if (words[0] == "quit") Engine.Quit();
        else if (play == null) Console.WriteLine("not in the lobby");
        else if (words[0] == "play") play.ToTheGame();
        else if (words[0] == "ok") play.GetComponent<ConnectionLostHandler>().GoToWinLooseScreen();
        else if (words[0] == "buy" && words.Length == 2)
        {
            MarketOption option = (MarketOption)UnityEngine.Object.FindObjectOfType(typeof(MarketOption));
            option.itemId = words[1];
            option.buyItem();
        }
        else Console.WriteLine("commands: play, buy <itemId>, ok, quit");
    }
}
