/*
 * In-process tests of the match, level 1: an AI match played to the end, an online match with no
 * peer, and the controller that turns touches and packets into actions per tick. Objects are found
 * inside Capture right after loading and kept, and the assertions run after output is restored.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class MatchTests
{
    [Fact]
    public void AiMatchIsPlayedOutAndTheLobbyShowsTheResult()
    {
        Host.Reset(100);
        SceneData.AIMatch = true;
        Player master = null, slave = null;
        TextMesh masterBoard = null, score1 = null;
        int numberOfGames = 0;
        string output = Host.Capture(() =>
        {
            Host.Load(1);
            Match match = Host.Find<Match>();
            numberOfGames = match.numberOfGames;
            master = match.masterPlayer.GetComponent<Player>();
            slave = match.slavePlayer.GetComponent<Player>();
            masterBoard = GameObject.Find("ScoreMaster").GetComponent<TextMesh>();
            score1 = GameObject.Find("Score1").GetComponent<TextMesh>();
            Host.RunUntil(() => Engine.LoadedLevel == 0, 100000);
        });
        Assert.Same(PlayGamesPlatform.Instance, Social.Active);
        Assert.NotEqual(master.games, slave.games);
        Assert.True(Math.Max(master.games, slave.games) > numberOfGames / 2);
        // The master's board shows the slave's games first.
        Assert.Equal(slave.games + " : " + master.games, masterBoard.text);
        Assert.Equal("Player1 : " + master.games + " : " + master.score, score1.text);
        Assert.Contains("[InfoMessage] Game : ", output);
        Assert.Matches(@"\[InfoMessage\] (Fault|OUT|MISSED|GREAT SHOT)", output);
        Assert.Contains(master.games > slave.games ? "You won" : "You lost", output);
        // A win leaves 300 saved coins from the starting 100, and a loss leaves 100.
        Assert.Equal(master.games > slave.games ? 300 : 100, Host.SavedCoins());
    }

    [Fact]
    public void OnlineMatchWithNoAnsweringPeerEndsAfterPanicTimeInTheConnectionLostWindow()
    {
        Host.Reset();
        Host.Capture(() =>
        {
            Host.Load(1);
            // The wait is bounded by panicTime times 50 frames, plus 100 frames of slack.
            int panicFrames = Host.Find<LockStepReactor>().panicTime * 50;
            Host.RunUntil(() => Engine.LoadedLevel == 0, panicFrames + 100);
        });
        Assert.True(SceneData.lastMatchDisconnected);
        Assert.True(Host.Shown("ConnectionLost"));
    }

    [Fact]
    public void ControllerKeepsTheFirstActionOfATickAndTakesTheOpponentsFromPackets()
    {
        Host.Reset();
        SceneData.AIMatch = true;
        Host.Capture(() => Host.Load(1));
        RealTimePong pong = new RealTimePong();
        // A packet reads as tick, semicolon, action. The second packet for tick 7 does not replace
        // the first, and tick 8, which was never sent, gives an empty string.
        pong.OnRealTimeMessageReceived(true, "peer", Utils.GetBytes("7;1.5:20:3:4"));
        pong.OnRealTimeMessageReceived(true, "peer", Utils.GetBytes("7;0:0:0:0"));
        Controller controller = Controller.Instance;
        Assert.Equal("1.5:20:3:4", controller.GetNetworkAction(7));
        Assert.Equal(string.Empty, controller.GetNetworkAction(8));

        Player user = Host.Find<Match>().masterPlayer.GetComponent<Player>();
        Host.Capture(() => Host.RunUntil(() => user.gameObject.activeSelf, 10));
        // A touch that begins at (0, 0) and ends at (30, 200) is fed through two Update calls, so
        // the action for tick 1000 starts with 30:200.
        Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(0, 0) } };
        user.SendMessage("Update");
        Input.touches = new[] { new Touch { phase = TouchPhase.Ended, position = new Vector2(30, 200) } };
        user.SendMessage("Update");
        controller.UpdateUserInput(1000);
        // While input is ignored, the second update for tick 1000 keeps the first action, and tick
        // 1001 gets the idle 0:0:0:0.
        user.ignoreInput = true;
        controller.UpdateUserInput(1000);
        controller.UpdateUserInput(1001);
        Assert.StartsWith("30:200:", controller.GetUserAction(1000));
        Assert.Equal("0:0:0:0", controller.GetUserAction(1001));

        controller.UpdateCurrentControls(7);
        Assert.Equal("1.5:20:3:4", controller.CurrentNetworkActions);
    }
}
