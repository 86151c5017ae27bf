/*
 * Drives a fresh player's client through scripted commands and checks the printed inventory,
 * item-use and fabrication views. Each test signs a new player up, so the starting cards are
 * known. It then runs one script through Views and reads the result by show order: views[0] is the
 * first show's text, views[1] the next, and so on. Card numbers such as InventoryItemLogic#3
 * follow the order of the starting cards listed below. Slots counts item slots whether or not a
 * slot line carries a position.
 */
using System.Text.RegularExpressions;
using Xunit;

// Inventory and fabrication: see items, use one or all, merge (issue 16). A new player's cards, in
// world.json's order: #1 ship blueprint 10000 (2), #2 captain implant 1000000 (4), #3 processor
// 400000 (12), #4 processor 400001 (1).
public class InventoryTests
{
    /// <summary>
    /// Each test instance starts the game server before its test runs, since sign-up and play both
    /// need it.
    /// </summary>
    public InventoryTests() => Game.StartServer();

    /// <summary>
    /// Opens the inventory canvas and gives it three frames before later commands act on its cards.
    /// </summary>
    const string OpenInventory = "call SocialButtonLogic.ToggleInventoryCanvas\nframes 3\n";

    /// <summary>Signs a new player up, runs the commands and returns what each show printed, in order.</summary>
    static string[] Views(string commands)
    {
        var (email, name) = Game.NewUser();
        // Ten frames pass after sign-up before the test's own commands run.
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n" + commands);
        // Any exception text in the printed output fails the test, whatever the later asserts
        // check.
        Assert.DoesNotContain("Exception", shown);
        // Splits before each line holding only a word, optionally followed by (inactive), which is
        // how a show's header prints. Child lines contain slashes, so they never start a piece.
        // Empty pieces are dropped, so views are numbered from 0 by show order. A show whose
        // header contains parentheses, such as InventoryItemLogic(Clone), stays attached to the
        // previous piece.
        return Regex.Split(shown, @"(?m)^(?=\w+( \(inactive\))?\n)").Where(v => v.Length > 0).ToArray();
    }

    /// <summary>
    /// Counts slot lines under m_itemPanel, with or without a position suffix; every assert using
    /// it expects 35, whatever the filter or the number of cards holding items.
    /// </summary>
    static int Slots(string view) => Regex.Matches(view, @"m_itemPanel/InventoryItemLogic\(Clone\)(: \[position [^\]]*\])?\n").Count;

    [Fact]
    public void InventoryShowsTheItemsInSlotsAndFiltersByType()
    {
        // Shows the whole inventory, then shows it again under filter 13, which must hide the
        // blueprint (Items/5) and implant (Items/9) sprites.
        var views = Views(OpenInventory + "show InventoryLogic\ncall InventoryLogic.FilterOnItem 13\nshow InventoryLogic\n");
        Assert.Equal(35, Slots(views[0]));
        // The blueprint card prints no level line: its image line is followed directly by its
        // count, 2.
        Assert.Contains("m_itemImage: [sprite Items/5/10000]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 2\n", views[0]);
        Assert.Contains("[sprite Items/9/100]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_levelText: 1\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 4\n", views[0]);
        Assert.Equal(35, Slots(views[1]));
        // Under the filter, processor 400000 shows its 12 items and processor 400001 shows level 2
        // with one item.
        Assert.Contains("m_numberOfItemsText: 12\n", views[1]);
        Assert.Contains("m_levelText: 2\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 1\n", views[1]);
        Assert.DoesNotContain("Items/5/", views[1]);
        Assert.DoesNotContain("Items/9/", views[1]);
    }

    [Fact]
    public void UsingAnItemListsWhatItGaveAndTheLastOneRemovesItsCard()
    {
        // Uses one processor 400000 (card #3) and one 400001 (card #4) and updates resources. It
        // then sets filter 255 and back to 13 before the third show, so that show is under the
        // processor filter.
        var views = Views(OpenInventory + @"call InventoryItemLogic#3.UseItemClick
            call InventoryItemLogic#4.UseItemClick
            show UsedItemPanelLogic
            call ResourcesLogic.UpdateResources
            show ResourcesLogic
            call InventoryLogic.FilterOnItem 255
            call InventoryLogic.FilterOnItem 13
            show InventoryLogic
            ");
        // Each gain prints as a quantity line directly followed by that material's sprite; after
        // the two uses, both 200 ore and 100 dark matter are listed.
        Assert.Contains("m_usedItemQuantity: 200\nUsedItemPanelLogic/m_usedItemPanelScrollViewContentContainer/UsedItemPrefabLogic(Clone)/m_usedItemImage: [sprite Materials/Ore/Ore]", views[0]);
        Assert.Contains("m_usedItemQuantity: 100\nUsedItemPanelLogic/m_usedItemPanelScrollViewContentContainer/UsedItemPrefabLogic(Clone)/m_usedItemImage: [sprite Materials/DarkMatter/DarkMatter]", views[0]);
        Assert.Contains("m_oreText: 1400\n", views[1]);
        Assert.Contains("m_darkMatterText: 700\n", views[1]);
        // 12 - 1 = 11 processors 400000 remain. The level-2 card, which held a single item, is
        // gone, yet the slot count is still 35.
        Assert.Contains("m_numberOfItemsText: 11\n", views[2]);
        Assert.DoesNotContain("m_levelText: 2\n", views[2]);
        Assert.Equal(35, Slots(views[2]));
    }

    [Fact]
    public void UsingAllListsEverythingGivenAndTheCardGoes()
    {
        // Uses all twelve items of card #3 at once; 2400 and 1200 are 12 × 200 and 12 × 100.
        var views = Views(OpenInventory + "call InventoryItemLogic#3.UseAllItemsClick\nshow UsedItemPanelLogic\nshow InventoryLogic\n");
        Assert.Contains("m_usedItemQuantity: 2400\n", views[0]);
        Assert.Contains("m_usedItemQuantity: 1200\n", views[0]);
        // The card of 12 is gone, while the single processor 400001 is still listed.
        Assert.DoesNotContain("m_numberOfItemsText: 12\n", views[1]);
        Assert.Contains("m_numberOfItemsText: 1\n", views[1]);
    }

    [Fact]
    public void MergingProcessorsMakesTheNextLevel()
    {
        // Merge is pressed three times with 2 in the quantity field: first with no item chosen,
        // then with card #4 (400001, one item), then with card #3 (400000, twelve items).
        var views = Views(@"call BuildButtonLogic.ToggleFabricationCenterPanel
            call FabricationPanelLogic.FilterOnItem 13
            set FabricationPanelLogic.m_numberOfItemsToMergeInputField 2
            call FabricationPanelLogic.OnMergeItemsClick
            call FabricationItemLogic#4.OnItemClick
            call FabricationPanelLogic.OnMergeItemsClick
            call FabricationItemLogic#3.OnItemClick
            call FabricationPanelLogic.OnMergeItemsClick
            show UsedItemPanelLogic
            " + OpenInventory + "show InventoryLogic\n");
        // Merge pressed before any item is chosen, or with too few (400001), sends nothing.
        Assert.Contains("m_usedItemQuantity: 2\nUsedItemPanelLogic/m_usedItemPanelScrollViewContentContainer/UsedItemPrefabLogic(Clone)/m_usedItemImage: [sprite Items/13/400001]", views[0]);
        // The all-items view shows the level-1 processor down from 12 to 2. The level-2 processor
        // is at 3: its 1 plus the 2 reported in the used panel.
        Assert.Contains("m_levelText: 1\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 2\n", views[1]);
        Assert.Contains("m_levelText: 2\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 3\n", views[1]);
    }

    [Fact]
    public void PushedNewItemsTakeTheirSlotsAndAUsedUpCardGoes()
    {
        // Buys shop card #6, then merges 2 of fabrication card #2 under filter 9, the implants,
        // and waits three frames before the show.
        var views = Views(OpenInventory + @"call SocialButtonLogic.ToggleShopPanel
            frames 2
            call ShopItemLogic#6.OnBuyItemClick
            call BuildButtonLogic.ToggleFabricationCenterPanel
            call FabricationPanelLogic.FilterOnItem 9
            call FabricationItemLogic#2.OnItemClick
            set FabricationPanelLogic.m_numberOfItemsToMergeInputField 2
            call FabricationPanelLogic.OnMergeItemsClick
            frames 3
            show InventoryLogic
            ");
        // The shop's processor 400005 and the merge's two implants 1000001 in slots; the four implants 1000000 used up.
        Assert.Equal(35, Slots(views[0]));
        // The bought processor's card shows sprite Items/13/1, level 1 and one item.
        Assert.Contains("m_itemImage: [sprite Items/13/1]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_levelText: 1\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 1\n", views[0]);
        Assert.Contains("m_itemImage: [sprite Items/9/100]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_levelText: 2\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 2\n", views[0]);
        // No level-1 card is left behind showing a count of 0 once its four implants are used up.
        Assert.DoesNotContain("m_levelText: 1\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 0\n", views[0]);
    }

    [Fact]
    public void AUseGivingPreniumAndABlueprintListsBoth()
    {
        // Uses one ship blueprint, card #1.
        var views = Views(OpenInventory + "call InventoryItemLogic#1.UseItemClick\nshow UsedItemPanelLogic\n");
        // The used panel lists a blueprint sprite as well as 10 prenium.
        Assert.Contains("m_usedItemImage: [sprite Items/5/10000]", views[0]);
        Assert.Contains("m_usedItemQuantity: 10\nUsedItemPanelLogic/m_usedItemPanelScrollViewContentContainer/UsedItemPrefabLogic(Clone)/m_usedItemImage: [sprite Materials/Prenium/Prenium]", views[0]);
    }

    [Fact]
    public void ABoughtItemOfAnotherTypeWaitsForItsFilter()
    {
        // Filter 13 is on when shop card #2 is bought. The inventory is shown under that filter,
        // then under 255, and then card #5 is clicked and shown on its own.
        var views = Views(OpenInventory + "call InventoryLogic.FilterOnItem 13\ncall SocialButtonLogic.ToggleShopPanel\nframes 2\ncall ShopItemLogic#2.OnBuyItemClick\nframes 3\nshow InventoryLogic\ncall InventoryLogic.FilterOnItem 255\nshow InventoryLogic\ncall InventoryItemLogic#5.OnItemClick\nshow InventoryItemLogic#5\n");
        // The blueprint 10001 is not a processor: no extra card under the filter, its own under "All",
        // with its hover panel closed, as every slot's, until a first click opens it.
        Assert.Equal(35, Slots(views[0]));
        Assert.Contains("m_itemImage: [sprite Items/5/10001]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 1\n", views[1]);
        // The clicked card's own show has a header with parentheses, so Views leaves it inside
        // views[1]. The index of that header, which begins a line, splits the inventory part from
        // the card part. Slot lines carry the same name after a slash, so they are not matched.
        int card = views[1].IndexOf("\nInventoryItemLogic(Clone)");
        Assert.DoesNotContain("m_hoveredItemPanel", views[1][..card]);
        // Only the clicked card shows the hover panel, and its image is blueprint 10001, so the
        // bought item sits at card #5.
        Assert.Contains("InventoryItemLogic(Clone)/m_hoveredItemPanel\n", views[1][card..]);
        Assert.Contains("m_itemImage: [sprite Items/5/10001]\n", views[1][card..]);
    }
}
