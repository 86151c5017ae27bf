// Stand-in for the game's server: its alliances part (browse, create, join requests, the own alliance, donations, upgrade).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    const int Admiral = 4;
    /// <summary>The donation types 0-3, as the client numbers them, and the resource each gives.</summary>
    static readonly string[] DonationTypes = { "ore", "dark_matter", "prenium", "cash" };

    sealed class Alliance
    {
        public string Name;
        public int ImageIndex, Level = 1;
        public readonly Dictionary<Account, Member> Members = new Dictionary<Account, Member>();
        public readonly List<Account> Requests = new List<Account>();
        /// <summary>What the members donated and no upgrade has spent yet, by donation type.</summary>
        public readonly long[] Donations = new long[4];
    }

    sealed class Member
    {
        public int Position;   // 0-4, 4 the admiral
        public long Joined;
        public readonly long[] Donated = new long[4];
    }

    /// <summary>Every alliance, shared by all players, by name. A member's profile holds its alliance's name and emblem.</summary>
    readonly Dictionary<string, Alliance> m_alliances = new Dictionary<string, Alliance>(StringComparer.OrdinalIgnoreCase);

    JObject AllianceCatalogue => (JObject)m_catalogues["alliances"];

    Alliance AllianceOfMember(Account me) => m_alliances.GetValueOrDefault(AllianceOf(me));

    int MaxMembers(Alliance alliance) => (int)AllianceCatalogue["max_number_of_members"][alliance.Level - 1];

    /// <summary>Ranked by level; alliances of one level keep the order they were made in.</summary>
    [Handles("get/alliance_stats_information")]
    string GetAlliances(Account me, Dictionary<string, string> request)
    {
        List<Alliance> ranked = m_alliances.Values.OrderByDescending(a => a.Level).ToList();
        return JsonConvert.SerializeObject(ranked.ToDictionary(a => a.Name, a => new Dictionary<string, object>
        {
            { "alliance_name", a.Name },
            { "rank", (ranked.IndexOf(a) + 1).ToString() },
            { "level", a.Level.ToString() },
            { "alliance_image_index", a.ImageIndex.ToString() },
            { "current_number_of_members", a.Members.Count },
            { "max_number_of_members", MaxMembers(a) },
        }));
    }

    [Handles("get/alliance_status")]
    string GetAllianceStatus(Account me, Dictionary<string, string> request) =>
        AllianceOfMember(me)?.Members[me].Position.ToString() ?? "-1";

    [Handles("create_alliance")]
    string CreateAlliance(Account me, Dictionary<string, string> request)
    {
        string name = Field(request, "alliance_name");
        if (name == "" || m_alliances.ContainsKey(name) || AllianceOfMember(me) != null)
            return "-1";
        var alliance = new Alliance { Name = name, ImageIndex = int.Parse(Field(request, "alliance_image_index")) };
        alliance.Members.Add(me, new Member { Position = Admiral, Joined = Now });
        m_alliances.Add(name, alliance);
        me.Profile["alliance_name"] = name;
        me.Profile["alliance_image_index"] = alliance.ImageIndex;
        return "1";
    }

    [Handles("add/request_to_join")]
    string RequestToJoin(Account me, Dictionary<string, string> request)
    {
        if (!m_alliances.TryGetValue(Field(request, "alliance_name"), out Alliance alliance) || AllianceOfMember(me) != null || alliance.Requests.Contains(me))
            return "-1";
        alliance.Requests.Add(me);
        return "1";
    }

    [Handles("get/alliance_about_information")]
    string GetAllianceAbout(Account me, Dictionary<string, string> request)
    {
        Alliance alliance = AllianceOfMember(me);
        if (alliance == null)
            return "-1";
        return JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { "alliance_image_index", alliance.ImageIndex },
            { "alliance_name", alliance.Name },
            { "level", alliance.Level },
            // Nothing in the client sends a new one.
            { "message_of_the_day", null },
            { "admiral", new Dictionary<string, string> { { "user_name", alliance.Members.First(m => m.Value.Position == Admiral).Key.UserName } } },
            { "current_number_of_members", alliance.Members.Count },
            { "max_number_of_members", MaxMembers(alliance) },
        });
    }

    [Handles("get/alliance_members_information")]
    string GetAllianceMembers(Account me, Dictionary<string, string> request)
    {
        Alliance alliance = AllianceOfMember(me);
        if (alliance == null)
            return "-1";
        return JsonConvert.SerializeObject(alliance.Members.ToDictionary(m => m.Key.Id.ToString(), m => new Dictionary<string, object>
        {
            { "user_id", m.Key.Id.ToString() },
            { "user_name", m.Key.UserName },
            { "position", m.Value.Position },
            { "joined_timestamp", m.Value.Joined },
            { "last_online_timestamp", m.Key.LastOnline },
        }));
    }

    /// <summary>A player's rank: one more than the number of players of a higher level.</summary>
    [Handles("get/alliance_membership_requests")]
    string GetMembershipRequests(Account me, Dictionary<string, string> request)
    {
        Alliance alliance = AllianceOfMember(me);
        if (alliance == null)
            return "-1";
        return JsonConvert.SerializeObject(alliance.Requests.ToDictionary(r => r.Id.ToString(), r => new Dictionary<string, string>
        {
            { "user_name", r.UserName },
            { "level", r.Profile["level"].ToString() },
            { "rank", (1 + m_accountsById.Values.Count(a => (long)a.Profile["level"] > (long)r.Profile["level"])).ToString() },
        }));
    }

    [Handles("get/alliance_member_infrastucture_information")]
    string GetDonated(Account me, Dictionary<string, string> request)
    {
        Alliance alliance = AllianceOfMember(me);
        if (alliance == null)
            return "-1";
        long[] donated = alliance.Members[me].Donated;
        return JsonConvert.SerializeObject(Enumerable.Range(0, 4).ToDictionary(i => DonationTypes[i], i => donated[i]));
    }

    /// <summary>The amount is in points, each taking world.json's resources_per_point of its resource.</summary>
    [Handles("add/donate_to_alliance")]
    string DonateToAlliance(Account me, Dictionary<string, string> request)
    {
        Alliance alliance = AllianceOfMember(me);
        int type = int.Parse(Field(request, "donation_type"));
        if (alliance == null || !long.TryParse(Field(request, "donation_amount"), out long points) || points <= 0)
            return ResourcesReply(me);
        var amounts = new long[4];
        amounts[type] = points * (long)AllianceCatalogue["resources_per_point"][type];
        if (Pay(me, amounts[0], amounts[1], amounts[2], amounts[3]))
        {
            alliance.Donations[type] += amounts[type];
            alliance.Members[me].Donated[type] += amounts[type];
        }
        return ResourcesReply(me);
    }

    /// <summary>Spends the donations on world.json's cost of the alliance's next level, when they cover it.</summary>
    [Handles("add/upgrade_alliance")]
    string UpgradeAlliance(Account me, Dictionary<string, string> request)
    {
        Alliance alliance = AllianceOfMember(me);
        var costs = (JArray)AllianceCatalogue["upgrade_costs"];
        if (alliance == null || alliance.Level > costs.Count)
            return ResourcesReply(me);
        long[] cost = DonationTypes.Select(t => (long)costs[alliance.Level - 1][t]).ToArray();
        if (Enumerable.Range(0, 4).All(i => alliance.Donations[i] >= cost[i]))
        {
            for (int i = 0; i < 4; i++)
                alliance.Donations[i] -= cost[i];
            alliance.Level++;
        }
        return ResourcesReply(me);
    }
}
