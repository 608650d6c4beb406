// The battle log: the server's attacks on the player, shown newest first, and the notification of new ones.
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using networkConfig;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleLogTests : GameWorld
{
    /// <summary>
    /// Set by LogIn after each restart, since a restart replaces the scene objects the old
    /// references pointed to.
    /// </summary>
    UIBattleLogList log;
    /// <summary>
    /// The image object of the one UIBattleLogNotification beside the list; it is active while
    /// there are attacks the player has not yet seen.
    /// </summary>
    GameObject badge;

    // Another player, talking to the server as its client would.
    internal class Attacker
    {
        /// <summary>
        /// Filled by the constructor from the register and login replies and sent with every attack
        /// request.
        /// </summary>
        long uid, sessionId;

        /// <summary>
        /// Blocks on each async call with .Result, so the request finishes before the test goes on.
        /// It returns only the reply's "content" object, and GetProperty throws if that is missing.
        /// A new HttpClient is made and disposed per call.
        /// </summary>
        static JsonElement Post(string path, object dto)
        {
            using (var http = new HttpClient())
            {
                HttpResponseMessage reply = http.PostAsync(Server.Url + path, new StringContent(JsonSerializer.Serialize(dto), Encoding.UTF8, "application/json")).Result;
                return JsonDocument.Parse(reply.Content.ReadAsStringAsync().Result).RootElement.GetProperty("content");
            }
        }

        /// <summary>
        /// Register must come first, because login sends the uid that register returned.
        /// </summary>
        public Attacker(string name)
        {
            uid = Post(ServiceURIs.registerPath, new { username = name, clientVersion = 5 }).GetProperty("uid").GetInt64();
            sessionId = Post(ServiceURIs.loginPath, new { uid, clientVersion = 5 }).GetProperty("sessionId").GetInt64();
        }

        public void Attack(string outcome)
        {
            Thread.Sleep(20);   // later than the defender's last login, to the millisecond
            // attackStart picks the castle and returns its castleId, which attackEnd must echo
            // back. Stars are 3 for "VICTORY" and 0 for any other outcome.
            long castleId = Post(ServiceURIs.attackStartPath, new { uid, sessionId, clientVersion = 5 }).GetProperty("castleId").GetInt64();
            Post(ServiceURIs.attackEndPath, new { uid, sessionId, clientVersion = 5, castleId, outcome, stars = outcome == "VICTORY" ? 3 : 0 });
        }
    }

    /// <summary>Starts the game as the stored player, to the castle in Main.</summary>
    void LogIn()
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Host.Frame();
        log = Find<UIBattleLogList>();
        // Single throws unless exactly one notification exists under the list's parent. The true
        // argument counts it even while inactive.
        badge = log.transform.parent.GetComponentsInChildren<UIBattleLogNotification>(true).Single().image.gameObject;
    }

    UIBattleLogRow[] Show()
    {
        Click(UI, "Battle log button");
        Host.Frame();
        // One frame after the click lets the list fill. Without includeInactive, only rows that
        // are shown are returned.
        return log.list.GetComponentsInChildren<UIBattleLogRow>();
    }

    [Fact]
    public void LogShowsTheServersAttacksNewestFirstAndShowingItClearsTheNotification()
    {
        StartAndRegister("Dana");
        var carol = new Attacker("Carol");
        // Carol attacks while Dana is away, so the attack is new at her next login.
        carol.Attack("RETREAT");
        Restart();
        LogIn();
        Assert.True(badge.activeSelf);
        Assert.Single(Show());
        Assert.False(badge.activeSelf);

        carol.Attack("VICTORY");
        Restart();
        LogIn();
        Assert.True(badge.activeSelf);
        UIBattleLogRow[] rows = Show();
        Assert.Equal(2, rows.Length);
        Assert.All(rows, r => Assert.Equal("Carol", r.attackerName.text));
        // Both attacks ran moments ago, so each row shows the localized "just now" text.
        Assert.All(rows, r => Assert.Equal(GameViewBehaviour.GetLocalizedText("time.just_now"), r.attackHappenedAgo.text));
        // Checks that the localized text was found rather than the raw key being shown.
        Assert.NotEqual("time.just_now", rows[0].attackHappenedAgo.text);

        // newest first: the won raid, new since the last login
        Assert.Equal(StaticGameUtility.battleLog[1].stolenGold.ToString(), rows[0].stolenGold.text);
        Assert.Equal(StaticGameUtility.battleLog[1].stolenMana.ToString(), rows[0].stolenMana.text);
        Assert.NotEqual("0", rows[0].stolenGold.text);
        // A raid the attacker won shows as lost for the defender.
        Assert.True(rows[0].signLost.gameObject.activeSelf && !rows[0].signVictory.gameObject.activeSelf);
        Assert.True(rows[0].notification.activeSelf);
        // the retreat, seen before, took nothing and was held
        Assert.Equal("0", rows[1].stolenGold.text);
        Assert.True(rows[1].signVictory.gameObject.activeSelf && !rows[1].signLost.gameObject.activeSelf);
        Assert.False(rows[1].notification.activeSelf);
        Assert.False(badge.activeSelf);
    }
}
