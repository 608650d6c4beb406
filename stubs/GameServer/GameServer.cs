// Stand-in for the game's server: answers the client's JSON requests from state kept in memory (not the real server).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Xml.Linq;

using dtos.toClient;
using dtos.toServer;
using gameConfig;
using networkConfig;

namespace GameServerStandIn
{
    // One server for tests in the same process: Start on a port (0 = a free one), Stop.
    public static class GameServerHost
    {
        public static GameServer Current { get; private set; }

        public static string Start(int port = 0, string resourcesDir = null)
        {
            Stop();
            Current = new GameServer(resourcesDir);
            return Current.Start(port);
        }

        public static void Stop()
        {
            if (Current != null) Current.Stop();
            Current = null;
        }
    }

    public class GameServer
    {
        public const string LogEventPath = "/1/log_event";

        // Text keys of the refused usernames (code 10); the English dictionary holds them.
        public const string EmptyNameKey = "register.error.name_empty";
        public const string TakenNameKey = "register.error.name_taken";

        private class Refused : Exception
        {
            public Refused(string error) : base(error) { }
        }

        private class Player
        {
            public long uid;
            public string username;
            public long sessionId;
            public long lastLogin;
            public long castleId;
            public string data;
            public string economyData;
            public int level = 1;
            public int gold, mana, crystal;
            public string tutorialProgress = "None";
            public long attackedBy;         // uid of the attacker while the castle is under attack
            public long lastAttacked;
            public List<ListAttacksResultDTO.AttackLog> attacks = new List<ListAttacksResultDTO.AttackLog>();
        }

        private static readonly JsonSerializerOptions json = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() },
        };

        // The oldest client version served (code 7 below it); an operator raises it when a newer client is out.
        public int minClientVersion = NetworkConfig.minAllowedVersion;

        private readonly object gate = new object();
        private readonly List<Player> players = new List<Player>();
        private readonly List<string> logEvents = new List<string>();
        private readonly string initialCastle, initialEconomy;
        private readonly int initialGold, initialMana, initialCrystal;
        private long nextUid = 1, nextCastleId = 1001;
        private HttpListener listener;
        private Thread loop;

        public string Url { get; private set; }

        // Reads the shipped first castle and economy (SaveGameStateManager XML) from resourcesDir,
        // else GAMESERVER_RESOURCES, else Resources/ beside this assembly.
        public GameServer(string resourcesDir = null)
        {
            string dir = resourcesDir ?? Environment.GetEnvironmentVariable("GAMESERVER_RESOURCES")
                ?? Path.Combine(AppContext.BaseDirectory, "Resources");
            string castleXml = File.ReadAllText(Path.Combine(dir, "InitialConstructionData.xml"));
            string economyXml = File.ReadAllText(Path.Combine(dir, "InitialEconomyData.xml"));
            initialCastle = Encode(castleXml);
            initialEconomy = Encode(economyXml);
            XElement model = XDocument.Parse(economyXml).Descendants("resourceMaterialModel").FirstOrDefault();
            initialGold = ReadInt(model, "goldAmount");
            initialMana = ReadInt(model, "manaAmount");
            initialCrystal = ReadInt(model, "crystalAmount");
        }

        // Telemetry events received on /1/log_event, each as its JSON text.
        public List<string> LogEvents
        {
            get { lock (gate) return new List<string>(logEvents); }
        }

        public string Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            loop.Start();
            return Url;
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Close();
            loop.Join(TimeSpan.FromSeconds(5));
            listener = null;
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Serve(context); }
                catch (Exception e) { Console.Error.WriteLine("GameServer: " + e.Message); }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            int status = 200;
            string reply;
            lock (gate)
            {
                if (path == LogEventPath && context.Request.HttpMethod == "GET")
                    reply = "[" + string.Join(",", logEvents) + "]";
                else if (context.Request.HttpMethod != "POST")
                {
                    status = 405;
                    reply = "{}";
                }
                else
                {
                    try
                    {
                        object content = Handle(path, body);
                        if (content == null)
                        {
                            status = 404;
                            reply = "{}";
                        }
                        else
                            reply = Json(new Dictionary<string, object> { { "is_zentalor", true }, { "content", content } });
                    }
                    catch (Refused r)
                    {
                        reply = Json(new Dictionary<string, object> { { "is_zentalor", true }, { "failed", true }, { "error", r.Message } });
                    }
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // Returns the reply's content, or null for an unknown path.
        private object Handle(string path, string body)
        {
            switch (path)
            {
                case ServiceURIs.registerPath: return Register(Read<RegisterDTO>(body));
                case ServiceURIs.loginPath: return Login(Read<LoginDTO>(body));
                case ServiceURIs.pingPath: Check(Read<BaseToServerDTO>(body)); return new BaseToClientDTO();
                case ServiceURIs.castleLoadPath: return LoadCastle(Check(Read<CastleLoadDTO>(body)));
                case ServiceURIs.castleSavePath: return SaveCastle(Read<CastleSaveDTO>(body));
                case ServiceURIs.tutorialProgressSavePath: return SaveTutorialProgress(Read<TutorialProgressSaveDTO>(body));
                case ServiceURIs.economySavePath: return SaveEconomy(Read<EconomySaveDTO>(body));
                case ServiceURIs.attackStartPath: return StartAttack(Check(Read<AttackStartDTO>(body)));
                case ServiceURIs.attackEndPath: return EndAttack(Read<AttackEndDTO>(body));
                case ServiceURIs.listAttacksPath: return ListAttacks(Check(Read<ListAttacksDTO>(body)));
                case LogEventPath: return KeepLogEvents(body);
                default: return null;
            }
        }

        private RegisterResultDTO Register(RegisterDTO dto)
        {
            string name = (dto.username ?? "").Trim();
            if (name.Length == 0)
                throw new Refused("10:" + EmptyNameKey);
            if (players.Any(p => string.Equals(p.username, name, StringComparison.OrdinalIgnoreCase)))
                throw new Refused("10:" + TakenNameKey);

            var player = new Player
            {
                uid = nextUid++,
                username = name,
                castleId = nextCastleId++,
                data = initialCastle,
                economyData = initialEconomy,
                gold = initialGold,
                mana = initialMana,
                crystal = initialCrystal,
            };
            players.Add(player);
            return new RegisterResultDTO { uid = player.uid, username = player.username };
        }

        private LoginResultDTO Login(LoginDTO dto)
        {
            Player player = Find(dto.uid);
            if (player == null)
                throw new Refused("1:unknown uid " + dto.uid);
            if (player.attackedBy != 0)
                throw new Refused("6:castle under attack");

            long previous = player.lastLogin;
            player.lastLogin = Now();
            player.sessionId = Random.Shared.NextInt64(1, 1L << 52);
            return new LoginResultDTO
            {
                uid = player.uid,
                sessionId = player.sessionId,
                username = player.username,
                lastLogin = previous,
            };
        }

        private CastleLoadResultDTO LoadCastle(Player player)
        {
            return new CastleLoadResultDTO
            {
                castleId = player.castleId,
                data = player.data,
                economyData = player.economyData,
                level = player.level,
                gold = player.gold,
                mana = player.mana,
                crystal = player.crystal,
                tutorialProgress = player.tutorialProgress,
            };
        }

        private BaseToClientDTO SaveCastle(CastleSaveDTO dto)
        {
            Player player = CheckCastle(dto, dto.castleId);
            player.data = dto.data;
            player.level = dto.level;
            if (dto.tutorialProgress != null) player.tutorialProgress = dto.tutorialProgress;
            return new BaseToClientDTO();
        }

        private BaseToClientDTO SaveTutorialProgress(TutorialProgressSaveDTO dto)
        {
            Player player = CheckCastle(dto, dto.castleId);
            player.tutorialProgress = dto.tutorialProgress;
            return new BaseToClientDTO();
        }

        private BaseToClientDTO SaveEconomy(EconomySaveDTO dto)
        {
            Player player = CheckCastle(dto, dto.castleId);
            player.economyData = dto.economyData;
            player.gold = dto.gold;
            player.mana = dto.mana;
            player.crystal = dto.crystal;
            return new BaseToClientDTO();
        }

        // Picks the free castle of another player nearest in level, the longest unattacked first.
        private AttackStartResultDTO StartAttack(Player attacker)
        {
            foreach (Player p in players.Where(p => p.attackedBy == attacker.uid))
                p.attackedBy = 0;   // an attack never ended is given up

            Player target = players
                .Where(p => p != attacker && p.attackedBy == 0)
                .OrderBy(p => Math.Abs(p.level - attacker.level))
                .ThenBy(p => p.lastAttacked)
                .ThenBy(p => p.uid)
                .FirstOrDefault();
            if (target == null)
                throw new Refused("8:no suitable opponent");

            target.attackedBy = attacker.uid;
            target.lastAttacked = Now();
            return new AttackStartResultDTO
            {
                castleId = target.castleId,
                playerName = target.username,
                data = target.data,
                level = target.level,
                gold = Loot(target.gold),
                mana = Loot(target.mana),
            };
        }

        private BaseToClientDTO EndAttack(AttackEndDTO dto)
        {
            Player attacker = Check(dto);
            Player target = players.FirstOrDefault(p => p.castleId == dto.castleId && p.attackedBy == attacker.uid);
            if (target == null)
                throw new Refused("2:no attack on castle " + dto.castleId);

            target.attackedBy = 0;
            bool victory = dto.outcome == GameConfigs.Outcome.VICTORY;
            int gold = victory ? Loot(target.gold) : 0;
            int mana = victory ? Loot(target.mana) : 0;
            target.gold -= gold;
            target.mana -= mana;
            target.attacks.Add(new ListAttacksResultDTO.AttackLog
            {
                attackerUid = attacker.uid,
                attackerName = attacker.username,
                stolenGold = gold,
                stolenMana = mana,
                timestamp = Now(),
                outcome = victory ? GameConfigs.Outcome.LOSS : GameConfigs.Outcome.VICTORY,   // the defender's side of it
            });
            return new BaseToClientDTO();
        }

        private ListAttacksResultDTO ListAttacks(Player player)
        {
            int skip = Math.Max(0, player.attacks.Count - GameConfigs.listAttacksCount);
            return new ListAttacksResultDTO { attacks = player.attacks.Skip(skip).ToArray() };
        }

        private BaseToClientDTO KeepLogEvents(string body)
        {
            JsonElement events;
            try { events = JsonDocument.Parse(body).RootElement; }
            catch (JsonException) { throw new Refused("2:bad request"); }
            if (events.ValueKind == JsonValueKind.Array)
                logEvents.AddRange(events.EnumerateArray().Select(e => e.GetRawText()));
            else
                logEvents.Add(events.GetRawText());
            return new BaseToClientDTO();
        }

        private T Read<T>(string body) where T : VersionedToServerDTO
        {
            T dto = null;
            try { dto = JsonSerializer.Deserialize<T>(body, json); }
            catch (JsonException) { }
            if (dto == null)
                throw new Refused("2:bad request");
            if (dto.clientVersion < minClientVersion)
                throw new Refused("7:client version " + dto.clientVersion + " below " + minClientVersion);
            return dto;
        }

        // The sender's player for a live session whose castle is not under attack.
        private Player Check(BaseToServerDTO dto)
        {
            Player player = Find(dto.uid);
            if (player == null || player.sessionId == 0 || player.sessionId != dto.sessionId)
                throw new Refused("1:unknown uid or session");
            if (player.attackedBy != 0)
                throw new Refused("6:castle under attack");
            return player;
        }

        private Player CheckCastle(BaseToServerDTO dto, long castleId)
        {
            Player player = Check(dto);
            if (player.castleId != castleId)
                throw new Refused("2:castle " + castleId + " is not the player's");
            return player;
        }

        private Player Find(long uid)
        {
            return players.FirstOrDefault(p => p.uid == uid);
        }

        private static int Loot(int amount)
        {
            return (int)(amount * GameConfigs.captureRatio);
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static int ReadInt(XElement parent, string name)
        {
            XElement e = parent == null ? null : parent.Element(name);
            return e == null ? 0 : int.Parse(e.Value);
        }

        private static string Json(object value)
        {
            return JsonSerializer.Serialize(value, json);
        }
    }
}
