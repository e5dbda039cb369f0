// Stand-in for the game's server, so the game's code has a server to talk to here.
// The server's memory: one player profile, the other players, the balconomy (all from Data/*.json),
// fight history, replays and every body posted. Nothing is written back to disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// Answers each route with the JSON shape the client's DTO classes read (InitData, PlayerJSONProfile,
    /// StartBattleResponse, ListOfFightNotifications, LeaderboardList, TutorialCheck, ReplayWebData,
    /// ServerTimeData, ErrorDataJSON).
    /// </summary>
    public class GameState
    {
        public class Reply
        {
            public int Status;
            public JsonNode Body;

            public Reply(int status, JsonNode body)
            {
                Status = status;
                Body = body;
            }
        }

        public class PostedBody
        {
            public string Method;
            public string Route;
            public JsonObject Body;
        }

        private readonly JsonObject _profile;
        private JsonObject _balconomy;
        private readonly List<JsonObject> _players;
        private readonly List<JsonObject> _fights;
        private readonly Dictionary<string, JsonObject> _replays = new Dictionary<string, JsonObject>();
        private readonly List<PostedBody> _posted = new List<PostedBody>();
        private readonly Random _random = new Random();
        private JsonObject _currentFight;
        private int _currentFightTrophies;
        private string _password = string.Empty;
        private int _nextId = 1;
        private readonly Dictionary<string, Reply> _nextReplies = new Dictionary<string, Reply>();

        public GameState(JsonObject profile, JsonObject balconomy, List<JsonObject> players, List<JsonObject> fights)
        {
            _profile = profile;
            _balconomy = balconomy;
            _players = players;
            _fights = fights;
        }

        /// <summary>
        /// Reads Data/profile.json, balconomy.json, players.json and fights.json beside this assembly.
        /// </summary>
        public static GameState LoadFromDataFolder()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(GameState).Assembly.Location), "Data");
            return new GameState(
                ReadData(folder, "profile.json"),
                ReadData(folder, "balconomy.json"),
                ReadData(folder, "players.json")["players"].AsArray().Select(p => (JsonObject)p.DeepClone()).ToList(),
                ReadData(folder, "fights.json")["fights"].AsArray().Select(f => (JsonObject)f.DeepClone()).ToList());
        }

        private static JsonObject ReadData(string folder, string file)
        {
            JsonObject data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, file))).AsObject();
            // Each data file opens with a "_comment" saying what it is; it is not part of the data.
            data.Remove("_comment");
            return data;
        }

        public JsonObject Profile { get { return _profile; } }
        public JsonObject Balconomy { get { return _balconomy; } }
        public IReadOnlyList<JsonObject> Players { get { return _players; } }
        public IReadOnlyList<JsonObject> Fights { get { return _fights; } }
        public IReadOnlyList<PostedBody> Posted { get { return _posted; } }

        /// <summary>
        /// Test switch: how far the server's clock runs ahead of this machine's (getServerTime answers with it).
        /// </summary>
        public TimeSpan ClockOffset { get; set; }

        public static Reply Ok(JsonNode body = null)
        {
            return new Reply(200, body ?? new JsonObject());
        }

        /// <summary>
        /// ErrorDataJSON's shape: {error:{type,description,uri,data:{lockit,hours,reason}}}.
        /// </summary>
        public static Reply Error(int status, string type, string description, string uri)
        {
            return new Reply(status, new JsonObject
            {
                ["error"] = new JsonObject
                {
                    ["type"] = type,
                    ["description"] = description,
                    ["uri"] = uri,
                    ["data"] = new JsonObject { ["lockit"] = string.Empty, ["hours"] = 0, ["reason"] = string.Empty }
                }
            });
        }

        /// <summary>
        /// Test switch: the next request to the route (e.g. "userActivity") gets this reply instead of its own,
        /// once, as a real server answers an error (Error(503, "MAINTENANCE_MODE", ...)) or no body at all
        /// (a reply with a null Body).
        /// </summary>
        public void AnswerNextWith(string route, Reply reply)
        {
            lock (this)
            {
                _nextReplies[route] = reply;
            }
        }

        public Reply Handle(string method, string route, string argument, Dictionary<string, string> query, JsonObject body, string uri)
        {
            if (method == "POST" || method == "PUT")
            {
                _posted.Add(new PostedBody { Method = method, Route = route, Body = (JsonObject)body.DeepClone() });
            }
            if (_nextReplies.Remove(route, out Reply next))
            {
                return next;
            }

            switch (route)
            {
                case "getServerTime":
                    return Ok(ServerTime());
                case "init":
                    return Init(body, uri);
                case "getFightHistory":
                    return Ok(FightHistory(query));
                case "getUserData":
                case "getEnemyData":
                    JsonObject user = FindUser(argument);
                    return user == null ? Error(404, "RESOURCE_NOT_FOUND", "No such user: " + argument, uri) : Ok(user);
                case "refreshMap":
                    return Ok(new JsonObject { ["map"] = _profile["map"].DeepClone() });
                case "findNewPlayer":
                    return FindNewPlayer(body);
                case "getReplay":
                    return GetReplay(query, uri);
                case "getTopGlobalPlayers":
                    return Ok(Leaderboard(user => true));
                case "getLeague":
                    return Ok(Leaderboard(user => League((int)user["trophies"]) == League((int)_profile["trophies"])));
                case "tutorialCheck":
                    return Ok(new JsonObject { ["tutorialFinished"] = (int)_profile["currentTutorialState"] == 1 || _fights.Any(IsMyAttack) });
                case "postStartBattle":
                    return StartBattle(body, uri);
                case "postFightShootProjectile":
                    ShootProjectiles(body);
                    return Ok();
                case "postFightStars":
                    if (_currentFight != null)
                    {
                        _currentFight["stars"] = IntOf(body, "starsCount");
                    }
                    return Ok();
                case "postEndBattle":
                    EndBattle(body);
                    return Ok();
                case "postReplay":
                    return PostReplay(body);
                case "postDisplayName":
                    _profile["username"] = StringOf(body, "display_name");
                    return Ok();
                case "userUpdate":
                    UpdateProfile(body);
                    return Ok();
                case "TutorialProgress":
                    _profile["currentTutorialState"] = FirstInt(body, (int)_profile["currentTutorialState"]);
                    return Ok();
                case "uncoverCloud":
                    _profile["cloud"].AsArray().Add(FirstInt(body, 0));
                    return Ok();
                case "postClanEmail":
                    _profile["email"] = StringOf(body, "email");
                    return Ok();
                case "postUserRateApp":
                    _profile["didUserRateThisApp"] = true;
                    return Ok();
                case "LastNotificationVisible":
                    _profile["last_notification_visible"] = FirstLong(body, 0);
                    return Ok();
                case "iap":
                    // A purchase is never confirmed by the stand-in: billing stays unpaid.
                    return Error(403, "IAP_VALIDATION_ERROR", "Purchases are not verified by the stand-in server", uri);
                default:
                    if (method == "POST" || method == "PUT")
                    {
                        // Fire-and-forget routes (BuyRoom, UpgradeRoom, postFightDealedDamage, ...): kept in Posted.
                        return Ok();
                    }
                    return Error(404, "URI_NOT_FOUND", "Unknown route " + route, uri);
            }
        }

        public Reply HandleDebug(string method, string route, JsonObject body, string uri)
        {
            _posted.Add(new PostedBody { Method = method, Route = "debug/" + route, Body = (JsonObject)body.DeepClone() });
            switch (route)
            {
                case "getBalconomy":
                    return Ok(_balconomy.DeepClone());
                case "postBalconomy":
                    _balconomy = body;
                    return Ok();
                case "AddGems":
                    _profile["currency"]["hard"] = (int)_profile["currency"]["hard"] + FirstInt(body, 0);
                    return Ok();
                case "iap":
                    return Error(403, "IAP_VALIDATION_ERROR", "Purchases are not verified by the stand-in server", uri);
                default:
                    return Ok();
            }
        }

        /// <summary>
        /// ServerTimeData: the UTC time as ISO-8601 text.
        /// </summary>
        private JsonObject ServerTime()
        {
            return new JsonObject { ["serverTime"] = (DateTime.UtcNow + ClockOffset).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") };
        }

        /// <summary>
        /// InitData {user, balconomy, access_token, password}. An empty name is a new login and gets the
        /// stand-in's player with a fresh password; a name other than the player's is AUTH_FAILED.
        /// </summary>
        private Reply Init(JsonObject body, string uri)
        {
            string name = StringOf(body, "name");
            string password = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                _password = password = Guid.NewGuid().ToString("N");
            }
            else if (name != (string)_profile["userId"])
            {
                return Error(401, "AUTH_FAILED", "Unknown user " + name, uri);
            }

            return Ok(new JsonObject
            {
                ["user"] = _profile.DeepClone(),
                ["balconomy"] = _balconomy.DeepClone(),
                ["access_token"] = "standin-" + Guid.NewGuid().ToString("N"),
                ["password"] = password
            });
        }

        /// <summary>
        /// ListOfFightNotifications {fights:[FightNotification]}, the fights at or after ?timestamp= (0: all).
        /// </summary>
        private JsonObject FightHistory(Dictionary<string, string> query)
        {
            long since = 0;
            if (query.TryGetValue("timestamp", out string value))
            {
                long.TryParse(value, out since);
            }
            JsonArray fights = new JsonArray();
            foreach (JsonObject fight in _fights.Where(f => (long)f["timestamp"] >= since))
            {
                fights.Add(fight.DeepClone());
            }
            return new JsonObject { ["fights"] = fights };
        }

        /// <summary>
        /// A user's profile JSON (PlayerJSONProfile and BasicEnemyUserData fields) by _id, userId or
        /// username; "random" picks one of the other players.
        /// </summary>
        private JsonObject FindUser(string id)
        {
            if (id == (string)_profile["_id"] || id == (string)_profile["userId"])
            {
                return (JsonObject)_profile.DeepClone();
            }
            JsonObject player = id == "random"
                ? _players[_random.Next(_players.Count)]
                : _players.FirstOrDefault(p => id == (string)p["user"]["_id"] || id == (string)p["user"]["userId"] || id == (string)p["user"]["username"]);
            return player == null ? null : PublicProfile(player);
        }

        private static JsonObject PublicProfile(JsonObject player)
        {
            JsonObject profile = (JsonObject)player["user"].DeepClone();
            profile["castle"] = player["castle"].DeepClone();
            profile["stats"] = player["stats"]?.DeepClone() ?? new JsonObject { ["attacksWon"] = 0, ["attacksLost"] = 0, ["defencesWon"] = 0, ["defencesLost"] = 0 };
            return profile;
        }

        /// <summary>
        /// Puts another player (one not on the map yet, if any) in the slot at locationId and answers with the map.
        /// </summary>
        private Reply FindNewPlayer(JsonObject body)
        {
            int locationId = IntOf(body, "locationId");
            JsonArray map = _profile["map"].AsArray();
            JsonObject slot = map.Select(s => s.AsObject()).FirstOrDefault(s => (int)s["locationId"] == locationId);
            HashSet<string> onMap = new HashSet<string>(map.Select(s => (string)s["user"]["_id"]));
            List<JsonObject> free = _players.Where(p => !onMap.Contains((string)p["user"]["_id"])).ToList();
            JsonObject player = (free.Count > 0 ? free : _players)[_random.Next(free.Count > 0 ? free.Count : _players.Count)];
            if (slot == null)
            {
                slot = new JsonObject { ["locationId"] = locationId, ["rubies"] = 0 };
                map.Add(slot);
            }
            slot["occupied"] = true;
            slot["defeated"] = false;
            slot["user"] = player["user"].DeepClone();
            return Ok(new JsonObject { ["map"] = map.DeepClone() });
        }

        private JsonObject Leaderboard(Func<JsonObject, bool> onBoard)
        {
            List<JsonObject> everyone = _players.Select(p => PublicProfile(p)).Append(_profile).ToList();
            JsonArray board = new JsonArray();
            foreach (JsonObject user in everyone.Where(onBoard).OrderByDescending(u => (int)u["trophies"]))
            {
                board.Add(new JsonObject
                {
                    ["userId"] = (string)user["userId"],
                    ["display_name"] = (string)user["username"],
                    ["trophies"] = (int)user["trophies"],
                    ["attacksWon"] = (int)user["stats"]["attacksWon"],
                    ["defencesWon"] = (int)user["stats"]["defencesWon"]
                });
            }
            return new JsonObject { ["leaderboard"] = board };
        }

        /// <summary>
        /// The league (1 to 7) as the game's DataViewer.EconomyDataViewer counts it: the highest of 21 ranks whose
        /// required trophies (rank r: the balconomy's rankLevelsSettings curve at r - 1) the count reaches, three ranks a league.
        /// </summary>
        private int League(int trophies)
        {
            JsonNode curve = _balconomy["economy"]["rankLevelsSettings"];
            int rank = 1;
            while (rank < 21 && trophies >= (int)Math.Round((float)curve["powerFunctionParamA"] * (float)Math.Pow(rank, (float)curve["powerFunctionParamB"]) + (float)curve["powerFunctionParamC"]))
            {
                rank++;
            }
            return (rank - 1) / 3 + 1;
        }

        /// <summary>
        /// StartBattleResponse {enemy{defenderID, user{...castle...}, trophiesToEarn}, fightHistory} and a new
        /// fight record, finished by postEndBattle. A notificationId marks that defence as revenged.
        /// </summary>
        private Reply StartBattle(JsonObject body, string uri)
        {
            string defenderId = StringOf(body, "defenderId");
            JsonObject enemy = FindUser(string.IsNullOrEmpty(defenderId) ? "random" : defenderId);
            if (enemy == null || (string)enemy["_id"] == (string)_profile["_id"])
            {
                return Error(404, "RESOURCE_NOT_FOUND", "No such user: " + defenderId, uri);
            }

            string notificationId = StringOf(body, "notificationId");
            JsonObject revenged = _fights.FirstOrDefault(f => (string)f["_id"] == notificationId);
            if (revenged != null)
            {
                revenged["revenge"] = true;
            }

            _currentFightTrophies = Math.Max(5, 20 + ((int)enemy["trophies"] - (int)_profile["trophies"]) / 20);
            _currentFight = new JsonObject
            {
                ["_id"] = "fight-" + _nextId++,
                ["attacker"] = new JsonObject { ["userId"] = (string)_profile["userId"], ["username"] = (string)_profile["username"] },
                ["defender"] = new JsonObject { ["userId"] = (string)enemy["userId"], ["username"] = (string)enemy["username"] },
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["ammoList"] = new JsonArray(),
                ["attackerTrophies"] = (int)_profile["trophies"],
                ["defenderTrophies"] = (int)enemy["trophies"],
                ["attackerEarn"] = 0,
                ["defenderEarn"] = 0,
                ["resourcesList"] = new JsonArray(),
                ["stars"] = 0,
                ["percent"] = 0,
                ["replay"] = string.Empty,
                ["revenge"] = false
            };

            return Ok(new JsonObject
            {
                ["enemy"] = new JsonObject
                {
                    ["defenderID"] = (string)enemy["_id"],
                    ["user"] = enemy,
                    ["trophiesToEarn"] = _currentFightTrophies
                },
                ["fightHistory"] = (string)_currentFight["_id"]
            });
        }

        private void ShootProjectiles(JsonObject body)
        {
            if (_currentFight == null || !(body["shootedProjectile"] is JsonArray shots))
            {
                return;
            }
            JsonArray ammo = _currentFight["ammoList"].AsArray();
            foreach (JsonObject shot in shots.OfType<JsonObject>())
            {
                string id = StringOf(shot, "projectileId");
                int level = IntOf(shot, "projectileLevel");
                JsonObject entry = ammo.OfType<JsonObject>().FirstOrDefault(a => (string)a["projectileId"] == id && (int)a["projectileLevel"] == level);
                if (entry == null)
                {
                    entry = new JsonObject { ["projectileId"] = id, ["projectileLevel"] = level, ["projectileAmount"] = 0, ["ownerId"] = (string)_profile["_id"] };
                    ammo.Add(entry);
                }
                entry["projectileAmount"] = (int)entry["projectileAmount"] + 1;
            }
        }

        /// <summary>
        /// EndBattleData {resourcesList, stars, percent, ...} closes the current fight: a win (stars > 0) earns
        /// the trophies offered at the start, a loss costs half of them; the fight joins the history.
        /// </summary>
        private void EndBattle(JsonObject body)
        {
            if (_currentFight == null)
            {
                return;
            }
            int stars = body.ContainsKey("stars") ? IntOf(body, "stars") : (int)_currentFight["stars"];
            bool won = stars > 0;
            int earn = won ? _currentFightTrophies : -_currentFightTrophies / 2;
            _currentFight["stars"] = stars;
            _currentFight["percent"] = IntOf(body, "percent");
            _currentFight["resourcesList"] = body["resourcesList"]?.DeepClone() ?? new JsonArray();
            _currentFight["attackerEarn"] = earn;
            _currentFight["defenderEarn"] = -earn;

            _profile["trophies"] = Math.Max(0, (int)_profile["trophies"] + earn);
            JsonObject stats = _profile["stats"].AsObject();
            string counter = won ? "attacksWon" : "attacksLost";
            stats[counter] = (int)stats[counter] + 1;
            stats["winsStreak"] = won ? (int)stats["winsStreak"] + 1 : 0;
            if (stars == 3)
            {
                stats["threeStarsWins"] = (int)stats["threeStarsWins"] + 1;
            }
            string defenderUserId = (string)_currentFight["defender"]["userId"];
            foreach (JsonObject slot in _profile["map"].AsArray().OfType<JsonObject>())
            {
                if (won && (string)slot["user"]["userId"] == defenderUserId)
                {
                    slot["defeated"] = true;
                }
            }

            _fights.Add(_currentFight);
            _currentFight = null;
        }

        /// <summary>
        /// ReplayWebData as posted (its fight history id and the replay bytes) is kept under the fight's id and
        /// named in the fight's "replay", which getReplay?replayId= takes.
        /// </summary>
        private Reply PostReplay(JsonObject body)
        {
            string replayId = StringOf(body, "fightHistoryId");
            if (string.IsNullOrEmpty(replayId))
            {
                replayId = "replay-" + _nextId++;
            }
            _replays[replayId] = (JsonObject)body.DeepClone();
            // The client sends the replay at once and the battle's end through its queue, so the replay may
            // come while its fight is still the running one.
            JsonObject running = _currentFight != null && (string)_currentFight["_id"] == replayId ? _currentFight : null;
            JsonObject fight = _fights.FirstOrDefault(f => (string)f["_id"] == replayId) ?? running ?? _fights.LastOrDefault(IsMyAttack);
            if (fight != null)
            {
                fight["replay"] = replayId;
            }
            return Ok();
        }

        private Reply GetReplay(Dictionary<string, string> query, string uri)
        {
            query.TryGetValue("replayId", out string replayId);
            if (replayId == null || !_replays.TryGetValue(replayId, out JsonObject replay))
            {
                return Error(404, "RESOURCE_NOT_FOUND", "No such replay: " + replayId, uri);
            }
            return Ok(replay.DeepClone());
        }

        /// <summary>
        /// userUpdate/me: the client's full profile replaces the stored one, field by field.
        /// </summary>
        private void UpdateProfile(JsonObject body)
        {
            foreach (KeyValuePair<string, JsonNode> field in body.ToList())
            {
                _profile[field.Key] = field.Value?.DeepClone();
            }
        }

        private bool IsMyAttack(JsonObject fight)
        {
            return (string)fight["attacker"]["userId"] == (string)_profile["userId"];
        }

        private static string StringOf(JsonObject body, string key)
        {
            return body[key] is JsonValue value && value.TryGetValue(out string text) ? text : string.Empty;
        }

        private static int IntOf(JsonObject body, string key)
        {
            return body[key] is JsonValue value && value.TryGetValue(out int number) ? number : 0;
        }

        /// <summary>
        /// The first whole number in a body whose key the client's request class names (e.g. TutorialProgress).
        /// </summary>
        private static int FirstInt(JsonObject body, int fallback)
        {
            return (int)FirstLong(body, fallback);
        }

        private static long FirstLong(JsonObject body, long fallback)
        {
            foreach (KeyValuePair<string, JsonNode> field in body)
            {
                if (field.Value is JsonValue value && value.TryGetValue(out long number))
                {
                    return number;
                }
                if (field.Value is JsonValue text && text.TryGetValue(out string s) && long.TryParse(s, out long parsed))
                {
                    return parsed;
                }
            }
            return fallback;
        }
    }
}
