// Stand-in for the game's HTTP server: answers the POST requests of src/ServerManager.cs from per-player
// state held in memory and from config.json (the ConfigData file that GetConfig serves).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// Answers form-encoded POSTs from one in-memory world under a single lock. Handle checks
    /// maintenance, then either signs in on AuthenticationServer or resolves the sessionID and
    /// config hash, clears an expired daily task, and dispatches on the URL path to a handler that
    /// edits the Player and replies with JSON text or a bare error code. Prices, rewards and limits
    /// come from the parsed config's top level and its "server" section. Switches on the instance
    /// (Down, Maintenance, Stalls, ClockOffset, EmptyPoolCode) change how it answers, and a league
    /// battle is remembered from FindLeagueOpponent until VerifyBattleResult settles it.
    /// </summary>
    public sealed class Server
    {
        private const string InvalidSession = "-1";
        private const string InvalidParameters = "1";
        private const string NotEnoughCurrency = "2";
        private const string RequirementsNotMet = "4";
        private const string BlueprintDoesNotExist = "5";
        private const string InvalidSlot = "6";
        private const string ModuleDoesNotExist = "8";
        private const string BlueprintDifferent = "9";
        private const string InvalidNick = "10";
        private const string NickTaken = "11";
        private const string ShipInRepair = "12";
        private const string ConfigOutdated = "13";
        private const string UnderMaintenance = "14";
        private const string FacebookTokenNotValid = "15";
        private const string FacebookAccountDoesNotExist = "17";

        private static readonly Regex NickPattern = new Regex("^[A-Za-z0-9_-]{3,16}$");

        private readonly object m_lock = new object();
        private readonly string m_configText;
        private readonly JObject m_cfg;
        private readonly JObject m_srv;
        private readonly List<Player> m_players = new List<Player>();
        private readonly Dictionary<string, Player> m_byDevice = new Dictionary<string, Player>();
        private readonly Dictionary<string, Player> m_bySession = new Dictionary<string, Player>();
        private readonly HashSet<string> m_purchaseIds = new HashSet<string>();
        private HttpListener m_listener;
        private bool m_running;
        private bool m_down;
        private DateTime m_now;

        public Server(string configPath = null)
        {
            string path = configPath ?? Path.Combine(AppContext.BaseDirectory, "config.json");
            m_configText = File.ReadAllText(path);
            m_cfg = JObject.Parse(m_configText);
            m_srv = (JObject)m_cfg["server"];
            using (SHA1 sha = SHA1.Create())
            {
                ConfigHash = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(m_configText))).ToLowerInvariant();
            }
        }

        // While true the server does not listen (connections are refused), as if it were down.
        public bool Down
        {
            get { return m_down; }
            set
            {
                m_down = value;
                if (m_running && value)
                {
                    CloseListener();
                }
                else if (m_running && m_listener == null)
                {
                    Listen();
                }
            }
        }

        // While true every request is answered 14, as by a server under maintenance.
        public bool Maintenance { get; set; }

        // While true an empty opponent pool is answered with the client's EMPTY_POOL_CODE "2", not {"opponent":"empty"}.
        public bool EmptyPoolCode;

        // The next this many requests are carried out but answered only after StallTime, when the client has given up.
        public int Stalls;
        public TimeSpan StallTime = TimeSpan.FromSeconds(13);

        // The server's clock is the real clock plus this: a test moves it on as real time would pass, not to sleep.
        public TimeSpan ClockOffset;

        public string Prefix { get; private set; }
        // Changes when a new config is deployed; a request with another hash is answered 13.
        public string ConfigHash { get; set; }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start(string prefix)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            m_running = true;
            if (!m_down)
            {
                Listen();
            }
        }

        public void Stop()
        {
            m_running = false;
            CloseListener();
        }

        private void Listen()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            m_listener = listener;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        private void CloseListener()
        {
            if (m_listener != null)
            {
                m_listener.Stop();
                m_listener.Close();
                m_listener = null;
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string reply;
                if (context.Request.HttpMethod != "POST")
                {
                    context.Response.StatusCode = 405;
                    reply = InvalidParameters;
                }
                else
                {
                    bool stall;
                    lock (m_lock)
                    {
                        stall = Stalls > 0;
                        Stalls -= stall ? 1 : 0;
                    }
                    reply = Handle(path, ParseForm(body));
                    if (stall)
                    {
                        System.Threading.Thread.Sleep(StallTime);
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
                Console.WriteLine(context.Request.HttpMethod + " /" + path + " -> " + data.Length + " bytes");
            }
            catch (Exception e)
            {
                Console.WriteLine(context.Request.HttpMethod + " /" + path + " -> failed: " + e.Message);
                context.Response.Abort();
            }
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                form[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
            return form;
        }

        // Answers one request: action is the URL path (e.g. "GetShipData"), fields the form fields.
        public string Handle(string action, IDictionary<string, string> fields)
        {
            lock (m_lock)
            {
                m_now = DateTime.UtcNow + ClockOffset;
                if (Maintenance)
                {
                    return UnderMaintenance;
                }
                Request r = new Request(fields);
                if (action == "AuthenticationServer")
                {
                    return Authenticate(r);
                }
                Player p;
                if (!m_bySession.TryGetValue(r.Get("sessionID"), out p))
                {
                    return InvalidSession;
                }
                string hash = r.Get("configHash");
                if (hash.Length > 0 && hash != "empty" && hash != ConfigHash)
                {
                    return ConfigOutdated;
                }
                UpdateDaily(p);
                switch (action)
                {
                    case "VerifyNickname": return VerifyNickname(p, r);
                    case "GetConfig": return Json(new JObject { ["hash"] = ConfigHash, ["file"] = m_configText });
                    case "GetShipData": return Json(new JArray(p.Slots.Select(s => SlotJson(p, s))));
                    case "GetTimers": return Timers(p);
                    case "GetTechs": return Json(new JArray(p.Techs));
                    case "UnlockTech": return UnlockTech(p, r);
                    case "UploadShip": return UploadShip(p, r);
                    case "BuyShip": return BuyShip(p, r);
                    case "PurchaseFFAShip": return PurchaseFFAShip(p, r);
                    case "EnterFFABattle": return EnterFFABattle(p);
                    case "FindLeagueOpponent": return FindLeagueOpponent(p, r);
                    case "VerifyBattleResult": return VerifyBattleResult(p, r);
                    case "GetLeaderboard": return Leaderboard(p);
                    case "GetFriendData": return FriendData(p, r);
                    case "PurchaseVerificator": return VerifyPurchase(p, r);
                    case "BuySlot": return BuySlot(p);
                    case "InstantRepair": return InstantRepair(p, r);
                    case "UploadAchievements":
                        p.Achievements = r.Get("achievements");
                        return Json(new JObject { ["success"] = true });
                    case "SellShip": return SellShip(p, r);
                    case "UpgradeShip": return UpgradeShip(p, r);
                    default: return InvalidParameters;
                }
            }
        }

        // ---- login and profile ----

        private string Authenticate(Request r)
        {
            string device = r.Get("deviceID");
            if (device.Length == 0)
            {
                return InvalidParameters;
            }
            Player p;
            m_byDevice.TryGetValue(device, out p);
            if (r.Get("loginType") == "facebook")
            {
                string fbId = r.Get("fbAuth").Trim();
                if (fbId.Length == 0)
                {
                    return FacebookTokenNotValid;
                }
                Player linked = m_players.FirstOrDefault(x => x.FbId == fbId);
                if (linked == null)
                {
                    // An unknown account can only be linked to this device's guest that has none yet.
                    if (p == null || p.FbId != null)
                    {
                        return FacebookAccountDoesNotExist;
                    }
                    p.FbId = fbId;
                    linked = p;
                }
                p = linked;
            }
            else if (p == null)
            {
                p = NewPlayer();
            }
            m_byDevice[device] = p;
            if (p.Session != null)
            {
                m_bySession.Remove(p.Session);
            }
            p.Session = Guid.NewGuid().ToString("N");
            m_bySession[p.Session] = p;
            UpdateDaily(p);

            JObject reply = new JObject
            {
                ["sessionID"] = p.Session,
                ["nickname"] = p.Nickname,
                ["softCurrency"] = p.Soft,
                ["hardCurrency"] = p.Hard,
                ["level"] = p.Level,
                ["exp"] = p.Exp,
                ["rating"] = p.Rating,
                ["leagueWins"] = p.Wins,
                ["leagueLosses"] = p.Losses,
                ["achievements"] = p.Achievements,
                ["timeToNextDaily"] = DailySecondsLeft(p),
                ["dailyProgress"] = p.DailyProgress,
                ["ffaCD"] = SecondsLeft(p.FfaReadyAt),
                ["ffaShips"] = JsonConvert.SerializeObject(p.FfaShips),
                ["retentionBattles"] = new JArray(p.Retention)
            };
            p.Retention.Clear();
            return Json(reply);
        }

        private Player NewPlayer()
        {
            Player p = new Player();
            p.Id = m_players.Count + 1;
            p.Nickname = "Guest" + p.Id;
            p.Soft = (int)m_srv["startingSoft"];
            p.Hard = (int)m_srv["startingHard"];
            p.Rating = (int)m_srv["startingRating"];
            p.Techs.AddRange(m_srv["startingTechs"].Select(t => (string)t));
            for (int i = 0; i < (int)m_cfg["freeSlots"]; i++)
            {
                p.Slots.Add(new Slot());
            }
            m_players.Add(p);
            return p;
        }

        private string VerifyNickname(Player p, Request r)
        {
            string nick = r.Get("nickname");
            if (!NickPattern.IsMatch(nick))
            {
                return InvalidNick;
            }
            if (m_players.Any(x => x != p && x.NickChosen && string.Equals(x.Nickname, nick, StringComparison.OrdinalIgnoreCase)))
            {
                return NickTaken;
            }
            p.Nickname = nick;
            p.NickChosen = true;
            return "true";
        }

        private string Leaderboard(Player p)
        {
            List<Player> ranked = m_players.OrderByDescending(x => x.Rating).ThenBy(x => x.Id).ToList();
            int size = (int)m_srv["leaderboardSize"];
            JArray list = new JArray();
            for (int i = 0; i < ranked.Count; i++)
            {
                if (i < size || ranked[i] == p)
                {
                    list.Add(new JObject { ["rank"] = i + 1, ["rating"] = ranked[i].Rating, ["name"] = ranked[i].Nickname });
                }
            }
            return Json(list);
        }

        private string FriendData(Player p, Request r)
        {
            List<string> ids;
            try
            {
                ids = JsonConvert.DeserializeObject<List<string>>(r.Get("friendJson")) ?? new List<string>();
            }
            catch (JsonException)
            {
                return InvalidParameters;
            }
            IEnumerable<Player> friends = m_players.Where(x => x != p && x.FbId != null && ids.Contains(x.FbId));
            return Json(new JArray(friends.Select(x => new JObject { ["nickname"] = x.Nickname, ["rating"] = x.Rating })));
        }

        private string VerifyPurchase(Player p, Request r)
        {
            string bundle = r.Get("bundle");
            string id = r.Get("purchaseID");
            if (id.Length == 0)
            {
                return InvalidParameters;
            }
            JToken amount = m_cfg["iaps"][bundle];
            if (amount == null)
            {
                return Result(p, false, bundle);
            }
            // A purchase id is granted once; a repeat is answered as done without granting again.
            if (m_purchaseIds.Add(id))
            {
                p.Hard += (int)amount;
            }
            return Result(p, true, bundle);
        }

        // ---- hangar ----

        private string SlotJson(Player owner, Slot s)
        {
            JObject o = new JObject
            {
                ["main"] = s.Main,
                ["support"] = s.Support,
                ["playerName"] = owner.Nickname,
                ["rating"] = owner.Rating,
                ["mods"] = s.Mods,
                ["canSell"] = s.CanSell
            };
            return o.ToString(Formatting.None);
        }

        private string Timers(Player p)
        {
            JObject timers = new JObject();
            for (int i = 0; i < p.Slots.Count; i++)
            {
                timers[i.ToString()] = new JObject { ["repairTime"] = SecondsLeft(p.Slots[i].RepairUntil), ["durability"] = p.Slots[i].Durability };
            }
            return Json(timers);
        }

        private string UploadShip(Player p, Request r)
        {
            Slot s = GetSlot(p, r);
            JObject data = ParseObject(r.Get("data"));
            if (s == null || data == null)
            {
                return s == null ? InvalidSlot : InvalidParameters;
            }
            string main = (string)data["main"] ?? string.Empty;
            string bp = BlueprintOf(main);
            if (main.Length > 0 && bp == null)
            {
                return BlueprintDoesNotExist;
            }
            if (s.Blueprint != null && main.Length > 0 && bp != s.Blueprint)
            {
                return BlueprintDifferent;
            }
            if (main.Length == 0)
            {
                s.Clear();
            }
            else
            {
                if (s.Blueprint == null)
                {
                    s.Durability = (int)Bp(bp)["d"];
                }
                s.Blueprint = bp;
            }
            s.Main = main;
            s.Support = (string)data["support"] ?? string.Empty;
            s.BattleReady = string.Equals(r.Get("battleReady"), "true", StringComparison.OrdinalIgnoreCase);
            return Json(new JObject { ["success"] = true });
        }

        private string BuyShip(Player p, Request r)
        {
            Slot s = GetSlot(p, r);
            if (s == null)
            {
                return InvalidSlot;
            }
            string main;
            string support;
            string name = ShipOf(r.Get("data"), out main, out support);
            JObject bp = Bp(name);
            if (bp == null)
            {
                return BlueprintDoesNotExist;
            }
            // usingHard is a locked purchase: a hull above the player's level for its hard price.
            bool locked = r.Get("usingHard") == "true";
            if ((int)bp["lr"] > p.Level && !locked)
            {
                return RequirementsNotMet;
            }
            float mul = 1f - Discount(p, (int)bp["lr"]);
            int soft = locked ? 0 : Ceil((int)bp["cst"] * mul);
            int hard = locked ? (int)bp["hc"] : 0;
            if (p.Soft < soft)
            {
                // The hard price covers the share of the soft price that the player lacks.
                hard = Ceil((int)bp["hc"] * mul * (1f - (float)p.Soft / soft));
                soft = p.Soft;
            }
            if (p.Hard < hard)
            {
                return Result(p, false);
            }
            p.Soft -= soft;
            p.Hard -= hard;
            s.Clear();
            s.Blueprint = name;
            s.Main = main;
            s.Support = support;
            s.Durability = (int)bp["d"];
            return Result(p, true);
        }

        private string BuySlot(Player p)
        {
            if (p.Slots.Count >= (int)m_srv["maxSlots"])
            {
                return Result(p, false);
            }
            JArray prices = (JArray)m_cfg["slotPrices"];
            int index = Math.Clamp(p.Slots.Count - (int)m_cfg["freeSlots"], 0, prices.Count - 1);
            int price = (int)prices[index];
            if (p.Hard < price)
            {
                return Result(p, false);
            }
            p.Hard -= price;
            p.Slots.Add(new Slot());
            return Result(p, true);
        }

        private string InstantRepair(Player p, Request r)
        {
            Slot s = GetSlot(p, r);
            if (s == null || s.Blueprint == null)
            {
                return InvalidSlot;
            }
            int left = SecondsLeft(s.RepairUntil);
            if (left <= 0)
            {
                return Result(p, false);
            }
            JObject bp = Bp(s.Blueprint);
            int price = Ceil((int)bp["rc"] * (float)left / Math.Max(1, (int)bp["rt"]));
            if (p.Hard < price)
            {
                return Result(p, false);
            }
            p.Hard -= price;
            s.RepairUntil = DateTime.MinValue;
            return Result(p, true);
        }

        private string SellShip(Player p, Request r)
        {
            Slot s = GetSlot(p, r);
            if (s == null || s.Blueprint == null || !s.CanSell)
            {
                return InvalidSlot;
            }
            p.Hard += s.SellHard;
            s.Clear();
            return Result(p, true);
        }

        private string UpgradeShip(Player p, Request r)
        {
            Slot s = GetSlot(p, r);
            if (s == null || s.Blueprint == null)
            {
                return InvalidSlot;
            }
            JArray mods = (JArray)Bp(s.Blueprint)["mData"] ?? new JArray();
            int index;
            if (!int.TryParse(r.Get("upgrade"), out index) || index < 0 || index >= mods.Count || (s.Mods & (1 << index)) != 0)
            {
                return InvalidParameters;
            }
            int price = (int)mods[index]["hardPrice"];
            if (p.Hard < price)
            {
                return NotEnoughCurrency;
            }
            p.Hard -= price;
            s.Mods |= 1 << index;
            JObject main = ParseObject(s.Main);
            if (main != null)
            {
                main["modMask"] = s.Mods;
                s.Main = main.ToString(Formatting.None);
            }
            return Result(p, true);
        }

        private string UnlockTech(Player p, Request r)
        {
            string tech = r.Get("tech");
            JObject module = (JObject)m_srv["moduleEconomy"][tech];
            if (module == null)
            {
                return ModuleDoesNotExist;
            }
            if ((int)module["rl"] > p.Level)
            {
                return RequirementsNotMet;
            }
            if (p.Techs.Contains(tech))
            {
                return Result(p, false);
            }
            int cost = (int)module["cst"];
            if (p.Soft >= cost)
            {
                p.Soft -= cost;
            }
            else
            {
                // Missing soft currency is made up with hard currency, in proportion to the shortfall.
                int hard = Ceil((int)module["hcst"] * (1f - (float)p.Soft / cost));
                if (p.Hard < hard)
                {
                    return Result(p, false);
                }
                p.Hard -= hard;
                p.Soft = 0;
            }
            p.Techs.Add(tech);
            return Result(p, true);
        }

        // ---- league battles ----

        private string FindLeagueOpponent(Player p, Request r)
        {
            Slot s = GetSlot(p, r);
            if (s == null || s.Blueprint == null)
            {
                return InvalidSlot;
            }
            bool practice = r.Get("practice") == "true";
            // A practice match is allowed during a repair and costs no durability.
            if (SecondsLeft(s.RepairUntil) > 0 && !practice)
            {
                return ShipInRepair;
            }
            int slot = p.Slots.IndexOf(s);
            Battle last = p.Battle;
            int rerolls = r.Get("reroll") == "true" && last != null && last.Slot == slot ? last.Rerolls + 1 : 0;
            int rerollCost = (int)Bp(s.Blueprint)["rrc"];
            int price = rerollCost * rerolls;
            if (p.Hard < price)
            {
                return NotEnoughCurrency;
            }

            var candidates = m_players.Where(x => x != p)
                .SelectMany(x => x.Slots.Select(y => new { Owner = x, Slot = y }))
                .Where(c => c.Slot.BattleReady && c.Slot.Blueprint != null && SecondsLeft(c.Slot.RepairUntil) <= 0)
                .OrderBy(c => Math.Abs(c.Owner.Rating - p.Rating)).ThenBy(c => c.Owner.Id).ToList();
            if (rerolls > 0 && candidates.Count > 1)
            {
                candidates.RemoveAll(c => c.Owner == last.Opponent && c.Slot == last.OpponentSlot);
            }
            Battle battle = new Battle { Slot = slot, Practice = practice, Rerolls = rerolls, EnemyRating = p.Rating };
            p.Battle = battle;
            if (candidates.Count == 0)
            {
                // The client then fights one of its own stored enemy ships.
                return EmptyPoolCode ? "2" : Json(new JObject { ["opponent"] = "empty" });
            }
            var pick = candidates[0];
            battle.Opponent = pick.Owner;
            battle.OpponentSlot = pick.Slot;
            battle.EnemyBlueprint = pick.Slot.Blueprint;
            battle.EnemyRating = pick.Owner.Rating;
            p.Hard -= price;
            return Json(new JObject
            {
                ["opponent"] = SlotJson(pick.Owner, pick.Slot),
                ["newHardValue"] = p.Hard,
                ["nextRerollPrice"] = rerollCost * (rerolls + 1)
            });
        }

        private string VerifyBattleResult(Player p, Request r)
        {
            JObject rec = ParseObject(r.Get("replay"));
            if (rec == null)
            {
                return InvalidParameters;
            }
            float tp = (float?)rec["tp"] ?? 1f;
            float destroyed = (float?)rec["slotsDestroyed"] ?? 0f;
            if (tp < 1f || destroyed < 0f || destroyed > tp || ((int?)rec["modulesKilled"] ?? 0) < 0 || ((int?)rec["modulesLost"] ?? 0) < 0)
            {
                return "Cheater";
            }
            bool won = (bool?)rec["result"] ?? false;
            Battle battle = p.Battle;
            p.Battle = null;
            string playerShip = (string)rec["playerShip"] ?? string.Empty;
            int slotIndex = battle != null ? battle.Slot : p.Slots.FindIndex(x => x.Blueprint != null && (x.Main == playerShip || x.Blueprint == BlueprintOf(playerShip)));
            Slot slot = slotIndex >= 0 && slotIndex < p.Slots.Count ? p.Slots[slotIndex] : null;
            string enemyName = (battle != null ? battle.EnemyBlueprint : null) ?? BlueprintOf((string)rec["enemyShip"]) ?? (slot != null ? slot.Blueprint : null);
            JObject enemyBp = Bp(enemyName);
            if (enemyBp == null)
            {
                return BlueprintDoesNotExist;
            }
            bool practice = battle == null || battle.Practice;
            p.Battles++;

            float factor = (won ? 1f : (float)m_srv["lossRewardFactor"]) * (practice ? (float)m_srv["practiceRewardFactor"] : 1f);
            int xp = (int)Math.Round((int)enemyBp["xp"] * factor);
            int money = (int)Math.Round((int)enemyBp["rm"] * factor);
            p.Soft += money;
            AddExperience(p, xp);

            int enemyRating = battle != null ? battle.EnemyRating : p.Rating;
            if (!practice)
            {
                int step = (int)m_srv["ratingBase"];
                int delta = Math.Clamp(step + (won ? enemyRating - p.Rating : p.Rating - enemyRating) / (int)m_srv["ratingSpread"], 1, 2 * step);
                if (won)
                {
                    p.Rating += delta;
                    p.Wins++;
                }
                else
                {
                    p.Losses++;
                    if (p.Rating >= (int)m_cfg["lossLine"])
                    {
                        p.Rating = Math.Max(0, p.Rating - delta);
                    }
                }
                if (battle.Opponent != null)
                {
                    Defend(battle, p, slot, !won);
                }
            }

            JObject reply = new JObject { ["rewardMoney"] = money, ["rewardHard"] = 0, ["xp"] = xp, ["rating"] = p.Rating, ["enemyRating"] = enemyRating };
            bool emptied = false;
            int emptyMoney = 0;
            bool canSell = false;
            if (slot != null && slot.Blueprint != null && (battle == null || !battle.Practice))
            {
                JObject ownBp = Bp(slot.Blueprint);
                slot.CanSell = false;
                slot.SellHard = 0;
                slot.WinStreak = won ? slot.WinStreak + 1 : 0;
                slot.Durability -= (int)m_cfg[won ? "durabilityLossOnWin" : "durabilityLossOnLoss"];
                if (slot.Durability <= 0)
                {
                    // A worn-out ship is cleared; a long win streak pays its hard reward.
                    emptied = true;
                    emptyMoney = slot.WinStreak >= (int)m_srv["emptyStreakBonus"] ? (int)ownBp["hrm"] : 0;
                    p.Hard += emptyMoney;
                    slot.Clear();
                }
                else if (!won)
                {
                    slot.RepairUntil = m_now.AddSeconds((int)ownBp["rt"]);
                    // Deterministic draw against the blueprint's sell chance.
                    canSell = p.Battles * 0.6180339887 % 1.0 < (float)ownBp["hrc"];
                    slot.CanSell = canSell;
                    slot.SellHard = canSell ? (int)ownBp["hrm"] : 0;
                }
                reply["canSell"] = canSell;
                reply["hardReward"] = slot.SellHard;
            }
            reply["shipEmptied"] = emptied;
            reply["moneyFromEmpty"] = emptyMoney;
            reply["sellOk"] = canSell;

            string dailyRewards = string.Empty;
            if (won && !practice && p.DailyResetAt == DateTime.MinValue)
            {
                p.DailyProgress++;
                if (p.DailyProgress >= (int)m_srv["dailyTaskLimit"])
                {
                    JObject reward = (JObject)m_srv["dailyReward"];
                    p.Hard += (int)reward["hardReward"];
                    p.Soft += (int)reward["softReward"];
                    AddExperience(p, (int)reward["xpReward"]);
                    p.DailyResetAt = m_now.AddSeconds((int)m_srv["dailyCooldown"]);
                    dailyRewards = reward.ToString(Formatting.None);
                }
            }
            reply["timeToNextDaily"] = DailySecondsLeft(p);
            reply["dailyProgress"] = p.DailyProgress;
            reply["dailyRewards"] = dailyRewards;
            return Json(reply);
        }

        // Books the battle for the defending player, who sees it in the next login's retentionBattles.
        private void Defend(Battle battle, Player attacker, Slot attackerSlot, bool defenderWon)
        {
            Player owner = battle.Opponent;
            string attackerBp = attackerSlot != null && attackerSlot.Blueprint != null ? attackerSlot.Blueprint : battle.EnemyBlueprint;
            JObject bp = Bp(attackerBp);
            float factor = defenderWon ? (float)m_srv["defenseRewardFactor"] : 0f;
            int xp = (int)Math.Round((int)bp["xp"] * factor);
            int money = (int)Math.Round((int)bp["rm"] * factor);
            owner.Soft += money;
            AddExperience(owner, xp);
            owner.Retention.Add(new JObject
            {
                ["slot"] = owner.Slots.IndexOf(battle.OpponentSlot),
                ["blueprint"] = attackerBp,
                ["result"] = defenderWon,
                ["rewardXP"] = xp,
                ["rewardMoney"] = money
            });
        }

        // ---- fleet arena ----

        private string PurchaseFFAShip(Player p, Request r)
        {
            if (p.Level < (int)m_cfg["ffaLevelRequirement"] || p.FfaShips.Count >= (int)m_srv["ffaMaxShips"])
            {
                return RequirementsNotMet;
            }
            string name = r.Get("data");
            JObject bp = Bp(name);
            if (bp == null)
            {
                return BlueprintDoesNotExist;
            }
            if ((int)bp["lr"] > p.Level)
            {
                return RequirementsNotMet;
            }
            float multiplier = (float)m_cfg["ffaPriceMultiplier"];
            float mul = 1f - Discount(p, (int)bp["lr"]);
            int cost = Ceil((int)bp["cst"] * mul * multiplier) + (int)bp["ffae"];
            int hard = 0;
            if (p.Soft < cost)
            {
                hard = Ceil(Ceil((int)bp["hc"] * mul * (1f - (float)p.Soft / cost)) * multiplier);
                cost = p.Soft;
            }
            if (p.Hard < hard)
            {
                return Result(p, false);
            }
            p.Soft -= cost;
            p.Hard -= hard;
            p.FfaShips.Add(name);
            return Result(p, true);
        }

        private string EnterFFABattle(Player p)
        {
            if (p.FfaShips.Count == 0 || SecondsLeft(p.FfaReadyAt) > 0 || p.Level < (int)m_cfg["ffaLevelRequirement"])
            {
                return RequirementsNotMet;
            }
            int count = (int)m_srv["ffaOpponents"];
            List<Fleet> enemies = m_players.Where(x => x != p && x.FfaShips.Count > 0)
                .OrderBy(x => Math.Abs(x.Level - p.Level)).ThenBy(x => x.Id).Take(count)
                .Select(x => new Fleet(x.Nickname, x.FfaShips)).ToList();
            if (enemies.Count == 0)
            {
                enemies = m_srv["ffaBotFleets"].Take(count)
                    .Select(f => new Fleet((string)f["nickname"], f["ships"].Select(s => (string)s))).ToList();
            }
            Fleet own = new Fleet(p.Nickname, p.FfaShips);
            List<string> destroyed = new List<string>();
            float xp = 0f;
            float hard = 0f;
            foreach (Fleet enemy in enemies)
            {
                if (Strength(own) >= Strength(enemy))
                {
                    foreach (FleetShip ship in enemy.Ships)
                    {
                        ship.Alive = false;
                        destroyed.Add(ship.Name);
                        xp += (int)Bp(ship.Name)["xp"] * (float)m_cfg["ffaEnemyExpMulti"];
                        hard += (int)Bp(ship.Name)["hrm"] * (float)m_cfg["ffaEnemyHardMulti"];
                    }
                }
                else
                {
                    // A lost exchange costs the weakest ship still flying; the commander goes last.
                    FleetShip loss = own.Ships.Where(x => x.Alive).OrderBy(x => x.Commander).ThenBy(x => ShipStrength(x)).FirstOrDefault();
                    if (loss != null)
                    {
                        loss.Alive = false;
                    }
                }
            }
            int xpReward = (int)Math.Round(xp);
            int hardReward = (int)Math.Round(hard);
            AddExperience(p, xpReward);
            p.Hard += hardReward;
            int cooldown = (int)m_cfg["ffaTimer"];
            p.FfaReadyAt = m_now.AddSeconds(cooldown);

            JArray replay = new JArray { own.ToJson(enemies[0].Nickname) };
            foreach (Fleet enemy in enemies)
            {
                replay.Add(enemy.ToJson(p.Nickname));
            }
            return Json(new JObject
            {
                ["xpReward"] = xpReward,
                ["hardReward"] = hardReward,
                ["ffaCD"] = cooldown,
                ["destroyedByPlayer"] = new JArray(destroyed),
                ["replay"] = replay
            });
        }

        private float Strength(Fleet fleet)
        {
            return fleet.Ships.Where(x => x.Alive).Sum(x => ShipStrength(x));
        }

        // A ship is as strong as its blueprint's price; the commander gets the flag bonuses.
        private float ShipStrength(FleetShip ship)
        {
            JObject bp = Bp(ship.Name);
            float strength = bp == null ? 0f : (int)bp["cst"];
            if (ship.Commander)
            {
                strength *= (1f + (float)m_cfg["ffaFlagDmgBonus"]) * (1f + (float)m_cfg["ffaFlagHPBonus"]);
            }
            return strength;
        }

        // ---- helpers ----

        private JObject Bp(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return ((JObject)m_cfg["blueprints"]).Properties().Select(x => (JObject)x.Value).FirstOrDefault(x => (string)x["name"] == name);
        }

        // The blueprint name inside a SlotData JSON, a ship-save JSON or a bare blueprint name.
        private string BlueprintOf(string ship)
        {
            string main;
            string support;
            string name = ShipOf(ship, out main, out support);
            return Bp(name) != null ? name : null;
        }

        private string ShipOf(string data, out string main, out string support)
        {
            main = data ?? string.Empty;
            support = string.Empty;
            JObject o = ParseObject(main);
            if (o == null)
            {
                string name = main.Trim();
                main = new JObject { ["blueprint"] = name, ["modMask"] = 0, ["version"] = "1.1.0", ["cells"] = new JArray() }.ToString(Formatting.None);
                return name;
            }
            if (o["main"] != null)
            {
                main = (string)o["main"] ?? string.Empty;
                support = (string)o["support"] ?? string.Empty;
                o = ParseObject(main);
            }
            return o == null ? null : (string)o["blueprint"];
        }

        private static JObject ParseObject(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("{"))
            {
                return null;
            }
            try
            {
                return JObject.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static Slot GetSlot(Player p, Request r)
        {
            int slot;
            return int.TryParse(r.Get("slot"), out slot) && slot >= 0 && slot < p.Slots.Count ? p.Slots[slot] : null;
        }

        // Same rule as the client's Settings.GetBPDiscount.
        private float Discount(Player p, int bpLevel)
        {
            int steps = p.Level - bpLevel - 1;
            JArray discounts = (JArray)m_cfg["levelDiscounts"];
            return steps < 0 ? 0f : (float)discounts[Math.Min(discounts.Count - 1, steps)];
        }

        // One level-up at most per grant, with the overflow carried, as the client's PlayerData.AddExperience.
        private void AddExperience(Player p, long xp)
        {
            JArray limits = (JArray)m_cfg["levelLimits"];
            int index = p.Level - 1;
            long needed = index < limits.Count ? (long)limits[index] : long.MaxValue;
            p.Exp += xp;
            if (p.Exp >= needed)
            {
                p.Exp -= needed;
                p.Level++;
            }
        }

        private void UpdateDaily(Player p)
        {
            if (p.DailyResetAt != DateTime.MinValue && m_now >= p.DailyResetAt)
            {
                p.DailyResetAt = DateTime.MinValue;
                p.DailyProgress = 0;
            }
        }

        private int DailySecondsLeft(Player p)
        {
            return SecondsLeft(p.DailyResetAt);
        }

        private int SecondsLeft(DateTime until)
        {
            return until > m_now ? (int)Math.Ceiling((until - m_now).TotalSeconds) : 0;
        }

        private static int Ceil(float value)
        {
            return (int)Math.Ceiling(value);
        }

        private static string Result(Player p, bool success, string bundle = null)
        {
            JObject o = new JObject { ["success"] = success, ["newSoftValue"] = p.Soft, ["newHardValue"] = p.Hard };
            if (bundle != null)
            {
                o["bundle"] = bundle;
            }
            return Json(o);
        }

        private static string Json(JToken token)
        {
            return token.ToString(Formatting.None);
        }

        private sealed class Request
        {
            private readonly IDictionary<string, string> m_fields;

            public Request(IDictionary<string, string> fields)
            {
                m_fields = fields;
            }

            public string Get(string key)
            {
                string value;
                return m_fields != null && m_fields.TryGetValue(key, out value) && value != null ? value : string.Empty;
            }
        }

        private sealed class Player
        {
            public int Id;
            public string FbId;
            public string Session;
            public string Nickname;
            public bool NickChosen;
            public int Soft;
            public int Hard;
            public int Level = 1;
            public long Exp;
            public int Rating;
            public int Wins;
            public int Losses;
            public int Battles;
            public string Achievements = "{}";
            public int DailyProgress;
            public DateTime DailyResetAt = DateTime.MinValue;
            public DateTime FfaReadyAt = DateTime.MinValue;
            public Battle Battle;
            public readonly List<Slot> Slots = new List<Slot>();
            public readonly List<string> Techs = new List<string>();
            public readonly List<string> FfaShips = new List<string>();
            public readonly List<JObject> Retention = new List<JObject>();
        }

        private sealed class Slot
        {
            public string Blueprint;
            public string Main = string.Empty;
            public string Support = string.Empty;
            public int Mods;
            public bool CanSell;
            public int SellHard;
            public bool BattleReady;
            public int Durability;
            public int WinStreak;
            public DateTime RepairUntil = DateTime.MinValue;

            public void Clear()
            {
                Blueprint = null;
                Main = string.Empty;
                Support = string.Empty;
                Mods = 0;
                CanSell = false;
                SellHard = 0;
                BattleReady = false;
                Durability = 0;
                WinStreak = 0;
                RepairUntil = DateTime.MinValue;
            }
        }

        private sealed class Battle
        {
            public int Slot;
            public bool Practice;
            public int Rerolls;
            public Player Opponent;
            public Slot OpponentSlot;
            public string EnemyBlueprint;
            public int EnemyRating;
        }

        private sealed class FleetShip
        {
            public string Name;
            public bool Commander;
            public bool Alive = true;
        }

        private sealed class Fleet
        {
            public readonly string Nickname;
            public readonly List<FleetShip> Ships;

            public Fleet(string nickname, IEnumerable<string> ships)
            {
                Nickname = nickname;
                Ships = ships.Select((x, i) => new FleetShip { Name = x, Commander = i == 0 }).ToList();
            }

            public JObject ToJson(string target)
            {
                return new JObject
                {
                    ["nickname"] = Nickname,
                    ["target"] = target,
                    ["ships"] = new JArray(Ships.Select(x => new JObject { ["commander"] = x.Commander, ["alive"] = x.Alive, ["ship"] = x.Name }))
                };
            }
        }
    }
}
