/*
 * In-process tests of the lobby, level 0: matchmaking with no opponent, the coin pot, coin refill
 * over time, the result screen, the lost-connection window, the store and the saved game. Each
 * test starts from Host.Reset with a coin count and sets the scene flags. It then loads the level,
 * drives it with commands or frame steps, and finally reads UI text and the saved coins.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void PlayWithNoOpponentFallsBackToAnAiMatchThroughThePotWindow()
    {
        Host.Reset(300);
        // Binding port 0 gets a free port from the system, and stopping the probe leaves nothing
        // listening there, so no opponent answers on TENNIS_PORT.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Environment.SetEnvironmentVariable("TENNIS_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
        probe.Stop();
        SceneData.SecondsBeforeAIMatch = 1;
        Host.Capture(() =>
        {
            Host.Load(0);
            Program.Command(new[] { "play" });
            Host.RunUntil(() => Host.Shown("CoinsInThePot"), 200);
            Assert.True(SceneData.AIMatch);
            Assert.Equal(SceneData.potSize.ToString(), Host.Text("Pot"));
            Assert.Equal(SceneData.oppName, Host.Text("OppName"));
            Host.RunUntil(() => Engine.LoadedLevel == 1, 400);
        });
        Assert.Equal(RealTimeCommunicator.CommunicationState.Left, RealTimeCommunicator.GetCommunicationState());
        // The match price is taken from the 300 starting coins and saved.
        Assert.Equal(300 - SceneData.matchPrice, Host.SavedCoins());
    }

    [Fact]
    public void StakeThatTakesCoinsUnderTheLeastAmountStartsTheRefillClock()
    {
        Host.Reset(120);
        SceneData.AIMatch = true;
        Host.Capture(() =>
        {
            Host.Load(0);
            Host.Find<GoToGame>().CoinsPotCanvas.SetActive(true);
            Host.Find<PotManager>().UpdateCanvas();
        });
        // The stake leaves 20 of the 120 coins, and the out-of-coins time is stamped within the
        // last minute.
        Assert.Equal(20, Gartebex.genericItems.GetItem("coins"));
        Assert.True((DateTime.Now - Gartebex.genericItems.GetOutOfCoinsTime()).TotalMinutes < 1);
    }

    [Fact]
    public void CoinsUnderTheLeastAmountRefillForEachPeriodAndTheTimerStartsAgain()
    {
        Host.Reset(30);
        // The stamp is 65 minutes back, and the test expects 30 coins to become 50 and the timer
        // to restart at 00:30:00.
        Gartebex.genericItems.SetOutOfCoinsTime(DateTime.Now.AddMinutes(-65));
        Gartebex.SaveGame(null);
        Host.Capture(() =>
        {
            Host.Load(0);
            Host.RunUntil(() => Host.Text("Coins") == "50", 10);
            // One more frame runs after the coins read 50 and before the timer text is checked.
            Engine.Step();
        });
        Assert.Equal("00:30:00", Host.Text("Timer"));
    }

    [Fact]
    public void WonMatchPaysThePotOnce()
    {
        Host.Reset(100);
        SceneData.resultStatus = 1;
        Host.Capture(() => Host.Load(0));
        Assert.True(Host.Shown("WinLooseScreen"));
        Assert.Equal("You won " + SceneData.potSize + " coins", Host.Text("Result"));
        Assert.Equal(100 + SceneData.potSize, Host.SavedCoins());

        // Loading the lobby again shows the main menu and leaves the coins unchanged, so the pot
        // is paid only once.
        Host.Capture(() => Host.Load(0));
        Assert.True(Host.Shown("MainMenu"));
        Assert.Equal(100 + SceneData.potSize, Host.SavedCoins());
    }

    [Fact]
    public void ConnectionLostOkShowsLoadingThenTheLostResult()
    {
        Host.Reset(100);
        SceneData.lastMatchDisconnected = true;
        SceneData.resultStatus = -1;
        string output = Host.Capture(() =>
        {
            Host.Load(0);
            Assert.True(Host.Shown("ConnectionLost"));
            Program.Command(new[] { "ok" });
        });
        // Capture keeps output order, so the loading title must come before the lost result.
        Assert.True(output.IndexOf("[LoadingCanvasTitle]") < output.IndexOf("[Result] You lost"));
        Assert.True(Host.Shown("WinLooseScreen"));
        Assert.False(SceneData.lastMatchDisconnected);
        Assert.Equal(100, Host.SavedCoins());
    }

    [Fact]
    public void StorePurchaseAnswersUnpaidAndGivesNothing()
    {
        Host.Reset(40);
        string output = Host.Capture(() =>
        {
            Host.Load(0);
            Program.Command(new[] { "buy", "coins_500" });
        });
        Assert.Contains("purchase of coins_500 was not paid", output);
        Assert.Equal(40, Gartebex.genericItems.GetItem("coins"));
    }

    [Fact]
    public void SavedGameKeepsItemsAndTheOutOfCoinsTime()
    {
        Host.Reset(70);
        // A local time with seconds must come back equal after a save and load, and an item that
        // was never set reads 0.
        DateTime time = new DateTime(2026, 5, 1, 10, 30, 15, DateTimeKind.Local);
        Gartebex.genericItems.SetOutOfCoinsTime(time);
        Gartebex.SaveGame(null);
        Gartebex.genericItems = new GenericItems();
        Gartebex.LoadGame(() => { });
        Assert.Equal(70, Gartebex.genericItems.GetItem("coins"));
        Assert.Equal(time, Gartebex.genericItems.GetOutOfCoinsTime());
        Assert.Equal(0, Gartebex.genericItems.GetItem("gems"));
    }
}
