// The player: plays Unity's role for the game. Loads a scene, runs frames and takes typed commands
// from standard input (see DESIGN.md "The player"). Output on stdout; the game's logs go to stderr.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static readonly Assembly Game = typeof(NetworkingLogic).Assembly;
    static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
    {
        ["sign-in"] = new[] { "NetworkingLogic", "NetworkAndGameInfoLogic", "UserSignInLogic", "UserSignUpLogic", "ForgotPasswordLogic", "LanguageDropdownLogic", "CloseGameLogic" },
        ["ground-base"] = new[] { "BackgroundLogic" },
    };

    // ---- Scene setup: scene-held values that a job needs and no script sets. Keep it short. ----
    static void SceneSetup(MonoBehaviour script)
    {
        // The sign-up and forgot-password forms sit on their own panels, hidden until opened, as is
        // the fabrication centre's panel.
        var signIn = Runtime.singletons.GetValueOrDefault(typeof(UserSignInLogic)) as UserSignInLogic;
        if (script is UserSignUpLogic up)
            (signIn.m_signUpPanel, up.m_signUpPanel, up.m_signInPanel) = (up.gameObject, up.gameObject, signIn.m_signInPanel);
        if (script is ForgotPasswordLogic fp)
            (signIn.m_resetPasswordPanel, fp.m_forgotPasswordPanel, fp.m_signInPanel) = (fp.gameObject, fp.gameObject, signIn.m_signInPanel);
        if (script is UserSignUpLogic || script is ForgotPasswordLogic || script is FabricationPanelLogic)
            script.gameObject.SetActive(false);
        // So are the alliance screens; the alliance screen opens from the social panel and the council, the own-alliance panel from it.
        if (script is AlliancesLogic || script is UserAllianceLogic) script.gameObject.SetActive(false);
        if (script is SocialButtonLogic social)
            (social.m_allianceCanvas, social.m_navalAcademyCanvas, social.m_marketCanvas, social.m_shopPanel) = (Runtime.Singleton(typeof(AlliancesLogic)).gameObject,
                Runtime.Singleton(typeof(NavalAcademyLogic)).gameObject, Runtime.Singleton(typeof(MarketLogic)).gameObject, Runtime.Singleton(typeof(GalacticShopLogic)).gameObject);
        if (script is CouncilBuildingLogic council) council.m_council = Runtime.Singleton(typeof(AlliancesLogic)).gameObject;
        if (script is AlliancesLogic alliances) alliances.m_userAlliancePanel = Runtime.Singleton(typeof(UserAllianceLogic)).gameObject;
        // So is the inventory screen, on the social panel's inventory canvas: it fills itself when
        // opened, after BackgroundLogic set it up.
        if (script is InventoryLogic && Runtime.Singleton(typeof(SocialButtonLogic)) is SocialButtonLogic socialPanel)
        {
            socialPanel.m_inventoryCanvas.SetActive(false);
            script.transform.SetParent(socialPanel.m_inventoryCanvas.transform);
        }
        // The naval academy, on its stats panel, opens from its building and the social panel.
        if (script is NavalAcademyLogic na)
        {
            na.gameObject.SetActive(false);
            na.m_captainEnhancementsPanel.gameObject.SetActive(false);
        }
        if (script is NavalAcademyBuildingLogic nb)
            nb.m_navalAcademy = Runtime.Singleton(typeof(NavalAcademyLogic)).gameObject;
        // Its processor slots are shown.
        if (script is CaptainEnhancementsLogic ce)
            foreach (var slot in ce.m_redProcessors.Concat(ce.m_blueProcessors).Concat(ce.m_greenProcessors)) slot.gameObject.SetActive(true);
        // The ship designer's hull information panels open on demand.
        if (script is ShipPanelLogic hulls) foreach (var panel in hulls.m_shipInformationPanels) panel.SetActive(false);
        // The assembly line opens from its building's "enter" and closes by its own close; its rows are always there, each with its cancel confirmation hidden.
        if (script is AssemblyLineLogic line) line.m_assemblyLine = Runtime.Singleton(typeof(AssemblyLinePanelLogic)).gameObject;
        // The ship, equipment and knowledge research screens open from their buildings' enter and the research panel, which closes them;
        // the ship designer, holding its panels, from the ships panel. The university holds its branches.
        if (script is AerospaceEngineeringBuildingLogic ae) ae.m_aerospaceEngineering = Runtime.Singleton(typeof(ShipUpgradesLogic)).gameObject;
        if (script is EquipmentEngineeringBuildingLogic ee) ee.m_equipmentEngineering = Runtime.Singleton(typeof(EquipmentUpgradesLogic)).gameObject;
        if (script is UniversityBuildingLogic ub) ub.m_university = Runtime.Singleton(typeof(KnowledgeUpgradesLogic)).gameObject;
        if (script is ResearchButtonLogic rb)
            (rb.m_shipUpgradesCanvas, rb.m_equipmentUpgradeCanvas, rb.m_knowledgeUpgradesCanvas) = (Runtime.Singleton(typeof(ShipUpgradesLogic)).gameObject,
                Runtime.Singleton(typeof(EquipmentUpgradesLogic)).gameObject, Runtime.Singleton(typeof(KnowledgeUpgradesLogic)).gameObject);
        if (script is ShipUpgradesLogic || script is EquipmentUpgradesLogic || script is KnowledgeUpgradesLogic || script is ShipDesignerLogic) script.gameObject.SetActive(false);
        if (script is KnowledgeUpgradesLogic ku) foreach (var f in ku.GetType().GetFields()) if (f.GetValue(ku) is KnowledgeTechLogic branch) branch.transform.SetParent(ku.transform);
        if (script is ShipDesignerLogic sd) foreach (var panel in new MonoBehaviour[] { sd.m_designLogic, sd.m_additionPanelLogic, sd.m_shipPanelLogic }) panel.transform.SetParent(sd.transform);
        // The market and the shop open from the social panel, the market from its building too; its filters start on.
        if (script is MarketLogic || script is GalacticShopLogic) script.gameObject.SetActive(false);
        if (script is MarketBuildingLogic mb) mb.m_market = Runtime.Singleton(typeof(MarketLogic)).gameObject;
        if (script is MarketLogic ml) foreach (var t in new[] { ml.m_allItemsToggle, ml.m_shipBpsToggle, ml.m_weaponsToggle, ml.m_defenseToggle, ml.m_passiveToggle, ml.m_captainsToggle }) t.isOn = true;
        if (script is AssemblyLinePanelLogic a)
        {
            (a.m_assemblyLinePanel = a.gameObject).SetActive(false);
            for (int i = 0; i < a.m_shipsBeingBuiltPanel.Length; i++)
            {
                a.m_shipsBeingBuiltPanel[i].m_index = i;
                a.m_shipsBeingBuiltPanel[i].gameObject.SetActive(true);
                a.m_shipsBeingBuiltPanel[i].m_cancelShipBuildPanel.SetActive(false);
            }
        }
        // A building's panels stay closed until opened; the ground base is 2000 by 1000; the new
        // building's square is the object it places; each building type in the new-building panel
        // has its own entry and cost popup.
        if (script is BuildingLogic bl) foreach (var panel in new[] { bl.m_panel, bl.m_informationPanel, bl.m_upgradePanel }) panel.SetActive(false);
        if (script is GroundBaseLogic gb) gb.m_parent.GetComponent<RectTransform>().sizeDelta = new Vector2(2000, 1000);
        if (script is NewGroundBaseBuildingLogic || script is NewPortBaseBuildingLogic) ((BuildingLogic)script).m_buildingImage = script.GetComponent<Image>();
        // The view buttons switch between the game's ground base, port base and galaxy.
        if (script is ButtonsLogic views && Runtime.singletons.GetValueOrDefault(typeof(GroundBaseLogic)) is GroundBaseLogic ground)
            (views.m_groundBase, views.m_spaceBase, views.m_galaxy) = (ground.gameObject, Runtime.Singleton(typeof(GridPanelLogic)).gameObject, Runtime.Singleton(typeof(GalaxyPanelLogic)).gameObject);
        // The port's panel and its tabs open from the port; a planet's options and the galaxy's fleet options from a
        // planet, whose battle the galaxy opens on the port battle panel; an inventory card's hover panel from the card,
        // holding its use and sell options and its sell form, closed until Sell opens it, each with its controls.
        if (script is PortLogic portPanel)
        {
            foreach (var panel in new[] { portPanel.m_portPanel, portPanel.m_missionsPanel, portPanel.m_coliseumPanel, portPanel.m_tournamentPanel, portPanel.m_portOptionsPanel }) panel.SetActive(false);
            // The battle view (below) is the port battle panel, holding the grid, left for the space base.
            portPanel.m_spaceBase = Runtime.Singleton(typeof(GridPanelLogic)).gameObject;
            portPanel.m_portBattleGridLogic.transform.SetParent(portPanel.m_portBattle.transform);
            (portPanel.m_portBattleGridLogic.m_portBattle, portPanel.m_portBattleGridLogic.m_spaceBase) = (portPanel.m_portBattle.gameObject, portPanel.m_spaceBase);
        }
        if (script is PlanetPrefab planet) planet.m_planetOptionsPanel.SetActive(false);
        if (script is InventoryItemLogic card)
        {
            card.m_hoveredItemPanel.SetActive(false);
            card.m_clickedItemSellingOptionsPanel.SetActive(false);
            foreach (var panel in new[] { card.m_clickedItemOptionsPanel, card.m_clickedItemSellingOptionsPanel }) panel.transform.SetParent(card.m_hoveredItemPanel.transform);
            foreach (var control in new Component[] { card.m_useAllButton, card.m_sellButton }) control.transform.SetParent(card.m_clickedItemOptionsPanel.transform);
            foreach (var control in new Component[] { card.m_priceInputField, card.m_numberOfItemsInputField, card.m_cashToggle, card.m_preniumToggle }) control.transform.SetParent(card.m_clickedItemSellingOptionsPanel.transform);
        }
        // The game opens on the ground base: the galaxy is hidden until its button opens it.
        if (script is GalaxyPanelLogic galaxy)
        {
            galaxy.gameObject.SetActive(false);
            galaxy.m_fleetOptionsPanel.SetActive(false);
            galaxy.m_portBattle = Runtime.Singleton(typeof(PortBattlePanelLogic)).gameObject;
        }
        // The fleet designer is its own canvas, hidden until the ships panel or a fleet's edit opens it;
        // it shows four captains a page and nine fleet slots in a three by three grid.
        if (script is FleetDesignerPanel fd)
        {
            foreach (var extra in fd.m_captainImages.Skip(4).Concat(fd.m_fleetSlotPanels.Skip(9))) extra.SetActive(false);
            (fd.m_fleetDesignerPanel, fd.m_captainImages, fd.m_fleetSlotPanels) = (fd.gameObject, fd.m_captainImages.Take(4).ToArray(), fd.m_fleetSlotPanels.Take(9).ToArray());
            for (int i = 0; i < 9; i++) fd.m_fleetSlotPanels[i].transform.localPosition = new Vector3(150 * (i % 3), -150 * (i / 3), 0);
            fd.gameObject.SetActive(false);
        }
        // The resources start first, as the project's script execution order would have them: the
        // base's fleets read the player's dark matter as BackgroundLogic sets them up.
        if (script is ResourcesLogic) { Runtime.behaviours.Remove(script); Runtime.behaviours.Insert(0, script); }
        if (script is ShipsButtonLogic sb)
            (sb.m_fleetDesignerCanvas, sb.m_shipDesignerCanvas) = (Runtime.Singleton(typeof(FleetDesignerPanel)).gameObject, Runtime.Singleton(typeof(ShipDesignerLogic)).gameObject);
        // The battle view is the port battle panel, holding the grid, hidden until a battle opens it from
        // the space base and leaving for it; its stats panels, end-of-battle panel and stop button are hidden
        // until shown, its nine slot panels a side and the info panel's weapon and defence panels are there.
        if (script is PortBattlePanelLogic) script.gameObject.SetActive(false);
        if (script is PortBattleGridLogic grid)
        {
            grid.m_endOfBattlePanel.SetActive(false);
            grid.m_stopMissionButton.SetActive(false);
            foreach (var slot in grid.m_attackingFleetSlotPanels.Take(9).Concat<MonoBehaviour>(grid.m_defendingFleetSlotPanels.Take(9))) slot.gameObject.SetActive(true);
        }
        if (script is PortBattleFleetLogic battleFleet) battleFleet.m_fleetStatsPanel.SetActive(false);
        if (script is PortBattleInfoPanel info)
            foreach (var panel in info.m_attackingFleetWeaponPrefabs.Concat<MonoBehaviour>(info.m_defendingFleetDefensePrefabs)) panel.gameObject.SetActive(true);
        if (script is PortBattleWeaponInfoPanelLogic weapon) weapon.m_hitRatePanel.SetActive(false);
        NewBuildingSelectionPanelLogic Own(NewBuildingSelectionPanelLogic entry)
        {
            entry = UnityEngine.Object.Instantiate(entry);
            entry.m_resourcesRequiredToBuildPanel = UnityEngine.Object.Instantiate(entry.m_resourcesRequiredToBuildPanel);
            return entry;
        }
        if (script is NewBuildingPanelLogic np)
            (np.m_quarrySelectionPanel, np.m_processingPlantSelectionPanel, np.m_mineSelectionPanel, np.m_hedgehogSelectionPanel, np.m_sentryTowerSelectionPanel)
                = (Own(np.m_quarrySelectionPanel), Own(np.m_quarrySelectionPanel), Own(np.m_quarrySelectionPanel), Own(np.m_quarrySelectionPanel), Own(np.m_quarrySelectionPanel));
    }

    static void Main()
    {
        // The game's server address setting points at this machine unless it is given.
        if (Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") == null)
            Environment.SetEnvironmentVariable("GAME_SERVER_ADDRESS", "127.0.0.1");
        Runtime.sceneSetup = SceneSetup;
        Runtime.activateScene = LoadScene;
        LoadScene("sign-in");
        Runtime.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            int frames = 1;
            try { frames = Run(line); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            for (int i = 0; i < frames; i++) Runtime.Frame();
        }
        Runtime.Quit();
    }

    // Unloads the scene's objects (statics stay) and creates the new scene's scripts.
    static void LoadScene(string name)
    {
        Runtime.UnloadScene();
        Runtime.sceneName = name;
        Runtime.Batch(() => { foreach (var s in Scenes[name]) Runtime.Singleton(ScriptType(s)); });
    }

    // Runs one command; returns the number of frames to run after it.
    static int Run(string line)
    {
        var parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
        string cmd = parts[0], target = parts.Length > 1 ? parts[1] : "", rest = parts.Length > 2 ? parts[2] : "";
        switch (cmd)
        {
            case "quit": Runtime.Quit(); return 0;
            case "frames": return int.Parse(target);
            case "key": Runtime.PressKey(target); return 1;
            case "mouse": Input._mouse = new Vector3(float.Parse(target, CultureInfo.InvariantCulture), float.Parse(rest, CultureInfo.InvariantCulture), 0); return 1;
            case "scene": PrintScene(); return 1;
            case "show": Show(Script(target)); return 1;
            case "call": Call(target, rest); return 1;
            case "set": Set(target, rest); return 1;
            default: throw new Exception("unknown command " + cmd);
        }
    }

    static Type ScriptType(string name)
    {
        var t = Game.GetType(name);
        if (t == null || !typeof(MonoBehaviour).IsAssignableFrom(t)) throw new Exception("unknown script " + name);
        return t;
    }

    // "Script" is the scene's own instance (made when first named); "Script#n" the n-th live copy (from 1);
    // "Script.field[i].field" a script the scene holds in a field (slots, rows, entries).
    static MonoBehaviour Script(string spec)
    {
        int dot = spec.LastIndexOf('.');
        if (dot > 0)
        {
            var owner = Script(spec.Substring(0, dot));
            var part = spec.Substring(dot + 1).Split('[', ']');
            object held = Field(owner.GetType(), part[0]).GetValue(owner);
            return (MonoBehaviour)(part.Length > 1 ? ((IList)held)[int.Parse(part[1])] : held);
        }
        int hash = spec.IndexOf('#');
        var type = ScriptType(hash < 0 ? spec : spec.Substring(0, hash));
        if (hash < 0)
        {
            // A script named for the first time is shown as its panel would be: Start runs before the command.
            bool shown = Runtime.singletons.TryGetValue(type, out var known) && known;
            var script = Runtime.Singleton(type) ?? throw new Exception("cannot create " + spec);
            if (!shown) Runtime.Frame();
            return script;
        }
        int n = int.Parse(spec.Substring(hash + 1));
        return Runtime.clones.Where(c => c && c.GetType() == type).ElementAtOrDefault(n - 1) ?? throw new Exception("no instance " + spec);
    }

    static (MonoBehaviour, string) Member(string target)
    {
        int dot = target.LastIndexOf('.');
        if (dot < 0) throw new Exception("expected <Script>.<member>: " + target);
        return (Script(target.Substring(0, dot)), target.Substring(dot + 1));
    }

    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    static void Call(string target, string rest)
    {
        var (script, name) = Member(target);
        var args = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        MethodInfo method = null;
        for (var t = script.GetType(); method == null && t != null; t = t.BaseType)
            method = t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
                  ?? t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length is int n && n > 0 && n < args.Length && m.GetParameters()[n - 1].ParameterType == typeof(string));
        if (method == null) throw new Exception($"no method {script.GetType().Name}.{name} taking {args.Length} argument(s)");
        var ps = method.GetParameters();
        if (ps.Length < args.Length) args = args.Take(ps.Length - 1).Append(string.Join(" ", args.Skip(ps.Length - 1))).ToArray();
        var values = ps.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        try
        {
            if (method.Invoke(method.IsStatic ? null : script, values) is IEnumerator routine) script.StartCoroutine(routine);
        }
        catch (TargetInvocationException e) { Runtime.LogException(e.InnerException); }
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (type == typeof(bool)) return text == "1" || text.Equals("on", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static FieldInfo Field(Type type, string name)
    {
        FieldInfo field = null;
        for (var t = type; field == null && t != null; t = t.BaseType)
            field = t.GetField(name, All | BindingFlags.DeclaredOnly);
        return field ?? throw new Exception($"no field {type.Name}.{name}");
    }

    // As typing or clicking would: input fields, toggles, sliders and dropdowns fire their change events.
    static void Set(string target, string text)
    {
        var (script, name) = Member(target);
        FieldInfo field = Field(script.GetType(), name);
        object value = field.IsStatic ? field.GetValue(null) : field.GetValue(script);
        // A GameObject field: whichever control it holds (an input field if none yet).
        if (value is GameObject g)
            value = new[] { typeof(TMP_InputField), typeof(Toggle), typeof(Slider), typeof(Scrollbar), typeof(Dropdown), typeof(TMP_Text), typeof(Text) }
                .Select(g.Find).FirstOrDefault(c => c != null) ?? g.GetComponent<TMP_InputField>();
        try
        {
            switch (value)
            {
                case TMP_InputField f: f.text = text; break;
                case Toggle t: t.isOn = (bool)Convert(text, typeof(bool)); break;
                case Slider s: s.value = (float)Convert(text, typeof(float)); break;
                case Scrollbar s: s.value = (float)Convert(text, typeof(float)); break;
                case Dropdown d: d.value = int.TryParse(text, out int i) ? i : d._options.IndexOf(text); break;
                case TMP_Text t: t.text = text; break;
                case Text t: t.text = text; break;
                case UnityEngine.Object _: throw new Exception($"cannot set {target}");
                default: field.SetValue(field.IsStatic ? null : script, Convert(text, field.FieldType)); break;
            }
        }
        catch (TargetInvocationException e) { Runtime.LogException(e.InnerException); }
    }

    // One line per text (and sprite, toggle, dropdown choice) of each active object: "path: text".
    static void Show(MonoBehaviour script)
    {
        var root = script.gameObject;
        if (!root.activeInHierarchy) { Console.WriteLine(root.name + " (inactive)"); return; }
        void Walk(GameObject g, string path)
        {
            bool printed = false;
            foreach (var c in g._comps)
            {
                if (c is Behaviour b && !b.enabled) continue;
                string s = c switch
                {
                    TMP_Text t => t.text, Text t => t.text, TMP_InputField f => f.text,
                    Image i when i.sprite => "[sprite " + i.sprite.name + "]",
                    Image i when i.fillAmount != 1 => $"[fill {i.fillAmount:0.00}]",
                    Image i when !i.color.Equals(new Color(1, 1, 1, 1)) => "[color " + i.color + "]",
                    Toggle t => t.isOn ? "[on]" : "[off]",
                    Slider v => $"[value {v.value:0.00}]",
                    Dropdown d when d._options.Count > 0 => d._options[d.value],
                    _ => null,
                };
                if (c is Graphic shade && shade.color.a < 1 && !string.IsNullOrEmpty(s)) s += " [dimmed]";
                if (!string.IsNullOrEmpty(s)) Console.WriteLine(path + ": " + s.Replace("\r", "").Replace("\n", "\\n"));
                printed |= !string.IsNullOrEmpty(s);
            }
            if (g.transform.localPosition is var at && (at.x != 0 || at.y != 0)) { Console.WriteLine(path + ": [position " + at + "]"); printed = true; }
            var turn = g.transform.localRotation.euler;
            if (turn.x != 0 || turn.y != 0 || turn.z != 0) Console.WriteLine(path + ": [rotation " + turn + "]");
            else if (!printed) Console.WriteLine(path);
            foreach (var child in g.transform._children.ToArray())
                if (child.gameObject.activeSelf) Walk(child.gameObject, path + "/" + child.name);
        }
        Walk(root, root.name);
    }

    static void PrintScene()
    {
        Console.WriteLine("scene: " + Runtime.sceneName);
        Console.WriteLine("scripts: " + string.Join(" ", Runtime.singletons.Values.Where(m => m).Select(m => m.GetType().Name)));
        var copies = Runtime.clones.Where(c => c).GroupBy(c => c.GetType().Name).Select(g => g.Key + " x" + g.Count());
        Console.WriteLine("instances: " + string.Join(", ", copies));
        // Objects that hold no script, such as effects made by Instantiate.
        Console.WriteLine("objects: " + string.Join(" ", Runtime.roots.Where(g => g && g.activeSelf && !g._comps.Any(c => c is MonoBehaviour)).Select(g => g.name)));
        var selected = UnityEngine.EventSystems.EventSystem.current._selected;
        Console.WriteLine("selected: " + (selected ? selected.name : "none"));
        if (Runtime.pendingLoad != null) Console.WriteLine("loading: " + Runtime.pendingLoad._scene + " " + (int)(Runtime.pendingLoad.progress * 100) + "%");
    }
}
