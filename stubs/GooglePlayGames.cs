// Stand-in for Google Play Games: sign-in answers for a local player, and real-time multiplayer
// joins two copies of the program on this machine over loopback. Settings (environment):
// TENNIS_PORT (default 47631), TENNIS_PLAYER_ID, TENNIS_PLAYER_NAME, TENNIS_AVATAR.
// Every callback reaches the game on its main loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        public readonly string ParticipantId;
        public readonly string DisplayName;
        public readonly string AvatarURL;

        public Participant(string id, string displayName, string avatarUrl)
        {
            ParticipantId = id;
            DisplayName = displayName;
            AvatarURL = avatarUrl;
        }
    }

    public interface RealTimeMultiplayerListener
    {
        void OnRoomConnected(bool success);
        void OnParticipantLeft(Participant participant);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    /// <summary>A quick game between this copy and the first other copy on the same port.</summary>
    public class RealTimeMultiplayerClient
    {
        private Room room;

        private class Room
        {
            public RealTimeMultiplayerListener listener;
            public TcpListener server;
            public TcpClient peer;
            public BinaryWriter writer;
            public Participant self, other;
            public volatile bool left;
        }

        /// <summary>
        /// The opponent counts and the variant are ignored: the first other copy on the port is
        /// joined, while Google Play Games matches players by them.
        /// </summary>
        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            LeaveRoom();
            Room r = room = new Room { listener = listener, self = PlayGamesPlatform.LocalParticipant() };
            new Thread(() => Join(r)) { IsBackground = true }.Start();
        }

        private void Join(Room r)
        {
            IPEndPoint address = new IPEndPoint(IPAddress.Loopback, PlayGamesPlatform.Port());
            // Connecting is retried until a peer answers or the room is left, so OnRoomConnected
            // is only ever called with true here, unlike Google Play Games, which reports a failed
            // setup with false.
            while (!r.left && r.peer == null)
            {
                try
                {
                    TcpClient client = new TcpClient();
                    client.Connect(address);
                    r.peer = client;
                }
                catch (SocketException)
                {
                    try
                    {
                        lock (r) { if (r.left) continue; r.server = new TcpListener(address); r.server.Start(); }
                        r.peer = r.server.AcceptTcpClient();
                        r.server.Stop();
                    }
                    catch (Exception) { if (r.server != null) r.server.Stop(); Thread.Sleep(200); }
                }
            }
            if (r.left) { if (r.peer != null) r.peer.Close(); return; }
            try
            {
                NetworkStream stream = r.peer.GetStream();
                r.writer = new BinaryWriter(stream);
                BinaryReader reader = new BinaryReader(stream);
                lock (r) { r.writer.Write(r.self.ParticipantId); r.writer.Write(r.self.DisplayName); r.writer.Write(r.self.AvatarURL); r.writer.Flush(); }
                r.other = new Participant(reader.ReadString(), reader.ReadString(), reader.ReadString());
                Engine.Post(() => { if (!r.left) r.listener.OnRoomConnected(true); });
                while (true)
                {
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    Engine.Post(() => { if (!r.left) r.listener.OnRealTimeMessageReceived(true, r.other.ParticipantId, data); });
                }
            }
            catch (Exception)
            {
                if (r.other == null) { r.peer.Close(); r.peer = null; Join(r); return; } // no handshake: look again
                Engine.Post(() => { if (!r.left) r.listener.OnParticipantLeft(r.other); });
            }
        }

        /// <summary>
        /// The reliable flag is ignored: every message goes over the TCP stream and arrives marked
        /// reliable, while Google Play Games may drop or reorder unreliable messages.
        /// </summary>
        public void SendMessageToAll(bool reliable, byte[] data)
        {
            Room r = room;
            if (r == null || r.writer == null || r.left) return;
            try { lock (r) { r.writer.Write(data.Length); r.writer.Write(data); r.writer.Flush(); } }
            catch (Exception) { }
        }

        public void LeaveRoom()
        {
            Room r = room;
            if (r == null) return;
            lock (r) { r.left = true; if (r.server != null) r.server.Stop(); }
            if (r.peer != null) r.peer.Close();
            room = null;
        }

        public Participant GetSelf() { return room != null ? room.self : null; }

        public List<Participant> GetConnectedParticipants()
        {
            List<Participant> all = new List<Participant>();
            // Self comes first and the opponent second, so the two copies see different orders;
            // Google Play Games orders this list by participant ID, the same for every
            // participant.
            if (room != null && room.other != null) { all.Add(room.self); all.Add(room.other); }
            return all;
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; private set; }
        public ILocalUser localUser { get; } = new LocalUser();
        public RealTimeMultiplayerClient RealTime { get; } = new RealTimeMultiplayerClient();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            InitializeInstance(null);
            Social.Active = Instance;
            return Instance;
        }

        internal static int Port()
        {
            return int.Parse(Environment.GetEnvironmentVariable("TENNIS_PORT") ?? "47631");
        }

        internal static Participant LocalParticipant()
        {
            string id = Environment.GetEnvironmentVariable("TENNIS_PLAYER_ID") ?? "player-" + Process.GetCurrentProcess().Id;
            return new Participant(id, Environment.GetEnvironmentVariable("TENNIS_PLAYER_NAME") ?? Environment.UserName,
                Environment.GetEnvironmentVariable("TENNIS_AVATAR") ?? string.Empty);
        }

        private class LocalUser : ILocalUser
        {
            /// <summary>
            /// Sign-in succeeds here with no interface, while Google Play Games can answer false.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                Participant self = LocalParticipant();
                UnityEngine.Debug.Log("Play Games: signed in as " + self.DisplayName + " (" + self.ParticipantId + ")");
                Engine.Post(() => callback(true));
            }
        }
    }
}
