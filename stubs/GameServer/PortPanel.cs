// Stand-in for the game's server: its port panel part (the coliseum and tournament queues, shared by all players, and the coliseum's pairing; the missions are the battle part's).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    /// <summary>The players waiting in the coliseum and in the tournament, in the order they entered, each with the fleets it entered ("A;B;").</summary>
    readonly List<(Account player, string fleets)> m_coliseumQueue = new List<(Account, string)>(), m_tournamentQueue = new List<(Account, string)>();

    /// <summary>The queue as the client lists it: {"user_id": "user_name"}.</summary>
    static string QueueReply(List<(Account player, string fleets)> queue) =>
        new JObject(queue.Select(q => new JProperty(q.player.Id.ToString(), q.player.UserName))).ToString(Formatting.None);

    /// <summary>
    /// The player joins the queue with its fleets unless it is in it already or in a battle, or its
    /// fleets are not free (FreeFleets); refused, the reply is {} (the client then stays out of the queue).
    /// </summary>
    string EnterQueue(List<(Account player, string fleets)> queue, Account me, string fleets)
    {
        if (queue.Any(q => q.player == me) || BattleOf(me) != null || FreeFleets(me, fleets, int.MaxValue) == null)
            return "{}";
        queue.Add((me, fleets));
        return QueueReply(queue);
    }

    static string LeaveQueue(List<(Account player, string fleets)> queue, Account me)
    {
        queue.RemoveAll(q => q.player == me);
        return QueueReply(queue);
    }

    /// <summary>
    /// The reply is the queue the player entered; then the first two players whose fleets are still
    /// free are paired into a battle between their fleets (the first queued attacks) and leave it.
    /// </summary>
    [Handles("enter_coliseum")]
    string EnterColiseum(Account me, Dictionary<string, string> request)
    {
        string reply = EnterQueue(m_coliseumQueue, me, Field(request, "fleets"));
        m_coliseumQueue.RemoveAll(q => BattleOf(q.player) != null || FreeFleets(q.player, q.fleets, int.MaxValue) == null);
        if (m_coliseumQueue.Count >= 2)
        {
            var (attacker, defender) = (m_coliseumQueue[0], m_coliseumQueue[1]);
            m_coliseumQueue.RemoveRange(0, 2);
            StartBattle(FreeFleets(attacker.player, attacker.fleets, int.MaxValue), FreeFleets(defender.player, defender.fleets, int.MaxValue));
        }
        return reply;
    }

    [Handles("cancel/remove_user_from_coliseum_queue")]
    string LeaveColiseum(Account me, Dictionary<string, string> request) => LeaveQueue(m_coliseumQueue, me);

    [Handles("get/coliseum_queue")]
    string GetColiseumQueue(Account me, Dictionary<string, string> request) => QueueReply(m_coliseumQueue);

    [Handles("add/enter_tournament")]
    string EnterTournament(Account me, Dictionary<string, string> request) => EnterQueue(m_tournamentQueue, me, Field(request, "fleets"));

    [Handles("cancel/remove_user_from_tournament_queue")]
    string LeaveTournament(Account me, Dictionary<string, string> request) => LeaveQueue(m_tournamentQueue, me);

    [Handles("get/tournament_queue")]
    string GetTournamentQueue(Account me, Dictionary<string, string> request) => QueueReply(m_tournamentQueue);
}
