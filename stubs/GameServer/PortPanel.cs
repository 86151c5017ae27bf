// Stand-in for the game's server: its port panel part (the coliseum and tournament queues, shared by all players; the missions are the battle part's).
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
    /// The player joins the queue with its fleets unless it is in it already or a fleet is unknown
    /// or in use; refused, the reply is {} (the client then stays out of the queue).
    /// </summary>
    static string EnterQueue(List<(Account player, string fleets)> queue, Account me, string fleets)
    {
        string[] names = fleets.Split(';', StringSplitOptions.RemoveEmptyEntries);
        if (names.Length == 0 || queue.Any(q => q.player == me) || names.Any(name => !(Fleet(me, name) is JObject fleet) || (int)fleet["in_use"] != 0))
            return "{}";
        queue.Add((me, fleets));
        return QueueReply(queue);
    }

    static string LeaveQueue(List<(Account player, string fleets)> queue, Account me)
    {
        queue.RemoveAll(q => q.player == me);
        return QueueReply(queue);
    }

    [Handles("enter_coliseum")]
    string EnterColiseum(Account me, Dictionary<string, string> request) => EnterQueue(m_coliseumQueue, me, Field(request, "fleets"));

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
