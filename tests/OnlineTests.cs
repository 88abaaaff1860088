/*
 * End-to-end test that runs two copies of the built program against each other on one free local
 * port. Each copy gets its own player id, name and saved-game folder through environment
 * variables. It is told to play through standard input, and its output lines are collected into a
 * list. The test waits for both copies to print a result, then checks that they met, that they
 * logged the same score and info lines, and that exactly one of them lost.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class OnlineTests
{
    /// <summary>A copy of the program started as the README starts it, with its own player and saved game.</summary>
    private static Process Start(string player, int port, List<string> output)
    {
        // The debug log on standard error is dropped, so that no pipe can hold a copy up.
        string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tennis.exe");
        // Because exec replaces the shell with mono, the Process object and its Kill act on the
        // program itself.
        ProcessStartInfo info = new ProcessStartInfo("sh", "-c 'exec mono \"" + program + "\" 2>/dev/null'")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        info.EnvironmentVariables["TENNIS_SPEED"] = "6";
        info.EnvironmentVariables["TENNIS_PORT"] = port.ToString();
        info.EnvironmentVariables["TENNIS_PLAYER_ID"] = player;
        info.EnvironmentVariables["TENNIS_PLAYER_NAME"] = player;
        info.EnvironmentVariables["TENNIS_DATA"] = Path.Combine(Path.GetTempPath(), "tennis-online-" + Guid.NewGuid());
        Process process = Process.Start(info);
        // Lines arrive on another thread, so the list is locked here as well as in Ended and
        // Points. A null line marks the end of the stream.
        process.OutputDataReceived += (sender, line) => { if (line.Data != null) lock (output) output.Add(line.Data); };
        process.BeginOutputReadLine();
        process.StandardInput.WriteLine("play");
        process.StandardInput.Flush();
        return process;
    }

    private static bool Ended(List<string> output)
    {
        lock (output) return output.Any(line => line.StartsWith("[Result] You"));
    }

    private static List<string> Points(List<string> output)
    {
        lock (output) return output.Where(line => line.StartsWith("[Score") || line.StartsWith("[InfoMessage]")).ToList();
    }

    [Fact]
    public void TwoCopiesFindEachOtherAndSeeTheSameMatch()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        List<string> alice = new List<string>(), bob = new List<string>();
        Process first = Start("alice", port, alice), second = Start("bob", port, bob);
        try
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!(Ended(alice) && Ended(bob)) && clock.Elapsed < TimeSpan.FromMinutes(4)) Thread.Sleep(200);
            // On failure, the message shows the last 15 lines from each copy.
            Assert.True(Ended(alice) && Ended(bob), "no result: " + string.Join("\n", alice.Skip(Math.Max(0, alice.Count - 15))) + "\n---\n" + string.Join("\n", bob.Skip(Math.Max(0, bob.Count - 15))));
            Assert.Contains("[OppName] bob", alice);
            Assert.Contains("[OppName] alice", bob);
            Assert.Contains(alice, line => line.StartsWith("[InfoMessage] Game : "));
            Assert.Equal(Points(alice), Points(bob));
            // Exactly one of the two copies reports a loss.
            Assert.NotEqual(alice.Contains("[Result] You lost"), bob.Contains("[Result] You lost"));
        }
        finally
        {
            first.Kill();
            second.Kill();
        }
    }
}
