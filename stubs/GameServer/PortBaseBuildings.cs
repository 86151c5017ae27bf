// Stand-in for the game's server: the port base part that is not its fleets (the port's buildings and defences are kept with the ground base's, GroundBase.cs, as "base": "port").
using System.Collections.Generic;

sealed partial class Game
{
    const int PortBaseNewBuilding = 0;

    /// <summary>The battle at the player's base (world "space_base_battle"), -1 while it is not under attack.</summary>
    [Handles("get/enter_space_base_battle")]
    string GetEnterSpaceBaseBattle(Account me, Dictionary<string, string> request) => ((long?)me.World["space_base_battle"] ?? -1).ToString();
}
