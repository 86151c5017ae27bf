// Stand-in for the game's server: the player's resources, which every screen pays from and refunds to.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    /// <summary>world "resources": {"ore","dark_matter","prenium","cash","coupons"}, whole numbers.</summary>
    static JObject Resources(Account me) => (JObject)me.World["resources"];

    /// <summary>The reply many requests end with: the player's resources.</summary>
    static string ResourcesReply(Account me) => Resources(me).ToString(Formatting.None);

    [Handles("get/resources")]
    string GetResources(Account me, Dictionary<string, string> request) => ResourcesReply(me);

    /// <summary>Takes the cost if the player has all of it; false (and nothing taken) otherwise.</summary>
    static bool Pay(Account me, long ore, long darkMatter, long prenium, long cash = 0)
    {
        JObject have = Resources(me);
        if ((long)have["ore"] < ore || (long)have["dark_matter"] < darkMatter || (long)have["prenium"] < prenium || (long)have["cash"] < cash)
            return false;
        Refund(me, -ore, -darkMatter, -prenium, -cash);
        return true;
    }

    static void Refund(Account me, long ore, long darkMatter, long prenium, long cash = 0)
    {
        JObject have = Resources(me);
        have["ore"] = (long)have["ore"] + ore;
        have["dark_matter"] = (long)have["dark_matter"] + darkMatter;
        have["prenium"] = (long)have["prenium"] + prenium;
        have["cash"] = (long)have["cash"] + cash;
    }
}
