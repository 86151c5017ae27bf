// Stand-in for the game's server: its galaxy part (every player's planet and the suns on the galaxy map, sending fleets to a planet, watching its battle).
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

    /// <summary>The player whose planet this is (planet_id, defending_user_id), or null.</summary>
    Account PlanetOwner(string userId) => int.TryParse(userId, out int id) && m_accountsById.TryGetValue(id, out Account planet) ? planet : null;

    /// <summary>
    /// The fleets attack that player's base: its defences and its fleets at home. Refused (-1) for no
    /// player or the player itself, a base already under attack, while the player is in a battle or
    /// unless its fleets are free (FreeFleets).
    /// </summary>
    [Handles("add/send_fleets")]
    string SendFleets(Account me, Dictionary<string, string> request)
    {
        Account planet = PlanetOwner(Field(request, "defending_user_id"));
        var fleets = FreeFleets(me, Field(request, "fleets"), int.MaxValue);
        if (planet == null || planet == me || BattleAt(planet) != null || BattleOf(me) != null || fleets == null)
            return "-1";
        return StartBattle(fleets, FleetsAtHome(planet), planet: planet).Id.ToString();
    }

    /// <summary>The player watches the battle fought at that planet; -1 when none is.</summary>
    [Handles("get/enter_planet")]
    string EnterPlanet(Account me, Dictionary<string, string> request)
    {
        if (!(PlanetOwner(Field(request, "planet_id")) is Account planet) || !(BattleAt(planet) is Battle battle))
            return "-1";
        Watch(me, battle);
        return battle.Id.ToString();
    }
}
