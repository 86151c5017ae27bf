// Stand-in for the game's server: its galaxy part (every player's planet and the suns on the galaxy map).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed partial class Game
{
    const int SandPlanet = 0, RedSun = 100;

    /// <summary>Catalogue "galaxy": "suns" by number, each at its {"x","y"}; players' planets fill rows of "planet_columns", from (1, 0) in sign-up order.</summary>
    JObject Galaxy => (JObject)m_catalogues["galaxy"];

    static JObject GalaxyViewPlanet(int textureType, int userId, int x, int y) =>
        new JObject { ["texture_type"] = textureType, ["user_id"] = userId, ["coordinates"] = new JObject { ["x"] = x, ["y"] = y } };

    /// <summary>Suns belong to no player: their user_id is 0.</summary>
    [Handles("get/all_galaxy_view_planets")]
    string GetAllGalaxyViewPlanets(Account me, Dictionary<string, string> request)
    {
        int columns = (int)Galaxy["planet_columns"];
        return new JObject
        {
            ["players"] = new JObject(m_accountsById.Values.Select(a => new JProperty(a.Id.ToString(), GalaxyViewPlanet(SandPlanet, a.Id, 1 + (a.Id - 1) % columns, (a.Id - 1) / columns)))),
            ["solar_centers"] = new JObject(((JObject)Galaxy["suns"]).Properties().Select(s => new JProperty(s.Name, GalaxyViewPlanet(RedSun, 0, (int)s.Value["x"], (int)s.Value["y"])))),
        }.ToString(Formatting.None);
    }
}
