/*
 * Drives a fresh player's client through the market and the galactic shop while a second protocol
 * client acts as seller or observer. Each test checks both the printed views and the server's
 * listing data. Because listings from other tests stay on the server, tests find a listing by
 * seller name and item id, or compute a card number from its place in get/market_items. Sell and
 * Listings talk to the server directly, while Listing and ShopCards build or count the text a show
 * prints.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The market (browse, sell from the market or an inventory card, buy, cancel) and the galactic shop
// (issue 17). Listings are shared by every test's players: a card's number in the market is its
// listing's place in get/market_items. A new player's sellable items: ship blueprint 10000 (2),
// captain implant 1000000 (4); 100 prenium.
public class MarketTests
{
    /// <summary>
    /// Starts the game server before each test.
    /// </summary>
    public MarketTests() => Game.StartServer();

    const string OpenMarket = "call SocialButtonLogic.ToggleMarketCanvas\nframes 2\n";
    const string OpenInventory = "call SocialButtonLogic.ToggleInventoryCanvas\nframes 3\n";
    /// <summary>
    /// Prefix of every market card's child lines; Listing and the count asserts build their
    /// expected text from it.
    /// </summary>
    const string Card = "MarketLogic/m_itemsScrollViewContentContainer/MarketItemLogic(Clone)/";

    /// <summary>Signs a new player up, runs the commands and returns what each show printed, in order.</summary>
    static string[] Views(string commands, out string name)
    {
        (string email, name) = Game.NewUser();
        string shown = Game.Play(Game.SignUp(email, name) + "frames 10\n" + commands);
        Assert.DoesNotContain("Exception", shown);
        // Splits before each line holding only a word, so each show's header starts a new piece;
        // unlike the inventory tests' split, a header marked (inactive) does not split here.
        return Regex.Split(shown, @"(?m)^(?=\w+\n)").Where(v => v.Length > 0).ToArray();
    }

    /// <summary>
    /// Parses get/market_items as a JSON object whose property names are listing ids, which the buy
    /// test's lookups by id rely on.
    /// </summary>
    static JObject Listings(Client client) => JObject.Parse(client.Send("get/market_items"));

    /// <summary>
    /// Lists items over the protocol and returns the server's reply, which the buy test uses as the
    /// listing id. By default the price is in prenium (is_cash 0) and one item is listed.
    /// </summary>
    static string Sell(Client seller, string itemId, string price, string isCash = "0", string count = "1") =>
        seller.Send("add/market_item", ("item_id", itemId), ("price", price), ("is_cash", isCash), ("number_of_items", count));

    /// <summary>
    /// Builds the four consecutive lines a market card prints: image, currency sprite, seller name
    /// and price. currency is Cash or Prenium, so a blueprint listed at 12 cash expects
    /// Materials/Cash/Cash.
    /// </summary>
    static string Listing(string itemType, string itemId, string currency, string seller, string price) =>
        $"{Card}m_itemImage: [sprite Items/{itemType}/{itemId}]\n{Card}m_cashOrPreniumImage: [sprite Materials/{currency}/{currency}]\n{Card}m_userNameText: {seller}\n{Card}m_priceText: {price}\n";

    [Fact]
    public void BrowsingShowsEachListingAndTheTypeFiltersHideAndShow()
    {
        using var seller = Client.SignUp(out string sellerName);
        Sell(seller, "10000", "12", isCash: "1");
        Sell(seller, "1000000", "34");
        // Shows the market, then shows it with filter 5 toggled on, then with it toggled off
        // again.
        var views = Views(OpenMarket + "show MarketLogic\ncall MarketLogic.ToggleFilter 5\nshow MarketLogic\ncall MarketLogic.ToggleFilter 5\nshow MarketLogic\n", out _);
        string ship = Listing("5", "10000", "Cash", sellerName, "12"), implant = Listing("9", "1000000", "Prenium", sellerName, "34");
        Assert.Contains(ship, views[0]);
        Assert.Contains(implant, views[0]);
        // Filter 5 hides the blueprint listing but keeps the implant listing.
        Assert.DoesNotContain(ship, views[1]);
        Assert.Contains(implant, views[1]);
        // The second toggle brings the blueprint listing back.
        Assert.Contains(ship, views[2]);
    }

    [Fact]
    public void ListingsShowHowManyItemsTheyHold()
    {
        using var seller = Client.SignUp(out string sellerName);
        Sell(seller, "10000", "13", count: "2");
        Sell(seller, "1000000", "14", count: "3");
        var views = Views(OpenMarket + "show MarketLogic\n", out _);
        // The count line must follow right after the same card's price line, which ties each count
        // to its own listing.
        Assert.Contains(Listing("5", "10000", "Prenium", sellerName, "13") + Card + "m_numberOfItemsText: 2\n", views[0]);
        Assert.Contains(Listing("9", "1000000", "Prenium", sellerName, "14") + Card + "m_numberOfItemsText: 3\n", views[0]);
    }

    [Fact]
    public void SellingFromTheMarketListsTheItemForEveryoneAndTakesItFromTheInventory()
    {
        // Opens sell mode, chooses market card #1 and lists one item at 9 prenium; the inventory
        // is shown afterwards.
        var views = Views(OpenMarket + @"call MarketLogic.OnSellButtonClick
            call MarketItemLogic#1.OnMarketItemClick
            set MarketLogic.m_priceToSellInputField 9
            set MarketLogic.m_quantityToSellInputField 1
            call MarketLogic.BuySellCancelItems
            frames 3
            " + OpenInventory + "show InventoryLogic\n", out string name);
        // A separate client reads the listings, so the check covers a player other than the
        // seller.
        using var other = Client.SignUp(out _);
        Assert.Contains(Listings(other).Properties(), p => (string)p.Value["user_name"] == name && (int)p.Value["item_id"] == 10000 && (int)p.Value["price"] == 9);
        // The blueprint card drops from 2 to 1.
        Assert.Contains("m_itemImage: [sprite Items/5/10000]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 1\n", views[0]);
    }

    [Fact]
    public void SellingFromAnInventoryCardListsItAndCountsTheCardDown()
    {
        // Card #1 is the blueprint. Its Sell form is filled with price 7, one item and the cash
        // toggle on. Then processor card #3, under filter 13, tries Sell too.
        var views = Views(OpenInventory + @"call InventoryItemLogic#1.OnItemClick
            call InventoryItemLogic#1.SellItemClick
            show InventoryItemLogic#1
            set InventoryItemLogic#1.m_priceInputField 7
            set InventoryItemLogic#1.m_numberOfItemsInputField 1
            set InventoryItemLogic#1.m_cashToggle 1
            call InventoryItemLogic#1.SellItem
            frames 3
            show InventoryLogic
            call InventoryLogic.FilterOnItem 13
            frames 1
            call InventoryItemLogic#3.OnItemClick
            call InventoryItemLogic#3.SellItemClick
            show InventoryLogic
            ", out string name);
        using var other = Client.SignUp(out _);
        // is_cash 1 on the listing comes from the cash toggle.
        Assert.Contains(Listings(other).Properties(), p => (string)p.Value["user_name"] == name && (int)p.Value["item_id"] == 10000 && (int)p.Value["is_cash"] == 1);
        // The card's show is the first output, so it is views[0]: its selling panel is open and
        // the plain options panel is not printed.
        Assert.Contains("InventoryItemLogic(Clone)/m_hoveredItemPanel/m_clickedItemSellingOptionsPanel\n", views[0]);
        Assert.DoesNotContain("/m_clickedItemOptionsPanel", views[0]);
        Assert.Contains("m_itemImage: [sprite Items/5/10000]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 1\n", views[1]);
        // A processor can't be sold: its Sell leaves the options, the sell button dimmed, and opens no sell form.
        Assert.Contains("m_hoveredItemPanel/m_clickedItemOptionsPanel/m_sellButton: [color RGBA(1.000, 1.000, 1.000, 0.500)] [dimmed]\n", views[2]);
        Assert.DoesNotContain("m_clickedItemSellingOptionsPanel", views[2]);
    }

    [Fact]
    public void BuyingAListingPaysTheSellerAndBringsTheItem()
    {
        using var seller = Client.SignUp(out _);
        string id = Sell(seller, "1000000", "30");
        // The seller trying to buy their own listing gets the reply -1.
        Assert.Equal("-1", seller.Send("buy_market_item", ("market_item_id", id)));
        // Card numbers start at 1, so the listing's index in get/market_items plus one is its
        // market card.
        int card = Listings(seller).Properties().ToList().FindIndex(p => p.Name == id) + 1;
        var views = Views(OpenMarket + $@"call MarketItemLogic#{card}.OnMarketItemClick
            call MarketLogic.BuySellCancelItems
            frames 3
            call ResourcesLogic.UpdateResources
            show ResourcesLogic
            " + OpenInventory + "call InventoryLogic.FilterOnItem 9\nshow InventoryLogic\n", out _);
        // The buyer pays 30 of their 100 prenium, leaving 70.
        Assert.Contains("m_preniumText: 70\n", views[0]);
        // The buyer's implant count goes from 4 to 5.
        Assert.Contains("[sprite Items/9/100]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_levelText: 1\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 5\n", views[1]);
        // The seller ends at 100 + 30 = 130 prenium, and the listing id no longer appears.
        Assert.Equal(130, (int)JObject.Parse(seller.Send("get/resources"))["prenium"]);
        Assert.Null(Listings(seller)[id]);
    }

    [Fact]
    public void CancelModeShowsOnlyOwnListingsAndCancellingReturnsTheItem()
    {
        using var other = Client.SignUp(out string otherName);
        Sell(other, "10000", "11");
        // Read before the player lists anything: the player's listing, coming after the existing
        // ones in get/market_items, takes card number count + 1.
        int own = Listings(other).Count + 1;
        var views = Views(OpenMarket + $@"call MarketLogic.OnSellButtonClick
            call MarketItemLogic#1.OnMarketItemClick
            set MarketLogic.m_priceToSellInputField 5
            set MarketLogic.m_quantityToSellInputField 1
            call MarketLogic.BuySellCancelItems
            frames 3
            call MarketLogic.OnSellingButtonClick
            show MarketLogic
            call MarketItemLogic#{own}.OnMarketItemClick
            call MarketLogic.BuySellCancelItems
            frames 3
            call MarketLogic.OnSellingButtonClick
            show MarketLogic
            " + OpenInventory + "show InventoryLogic\n", out string name);
        // Selling mode shows the player's own listing at 5 and nothing carrying the other seller's
        // name.
        Assert.Contains(Listing("5", "10000", "Prenium", name, "5"), views[0]);
        Assert.DoesNotContain(otherName, views[0]);
        // After the cancel, reopening selling mode shows no market cards at all.
        Assert.DoesNotContain(Card, views[1]);
        // The cancelled blueprint returns, so its card is back at 2.
        Assert.Contains("m_itemImage: [sprite Items/5/10000]\nInventoryLogic/m_itemPanel/InventoryItemLogic(Clone)/m_numberOfItemsText: 2\n", views[2]);
    }

    /// <summary>
    /// Counts shop cards by their positioned clone lines.
    /// </summary>
    static int ShopCards(string view) => Regex.Matches(view, @"m_shopItemsPanel/ShopItemLogic\(Clone\): \[position").Count;

    [Fact]
    public void ShopShowsCategoriesAndPagesAndBuyingTakesThePriceAndAddsTheItem()
    {
        var views = Views(@"call SocialButtonLogic.ToggleShopPanel
            frames 2
            show GalacticShopLogic
            call GalacticShopLogic.OnCategoryButtonClick 1
            show GalacticShopLogic
            call ShopItemLogic#9.OnBuyItemClick
            show ResourcesLogic
            call ShopItemLogic#3.OnBuyItemClick
            show ResourcesLogic
            call SocialButtonLogic.ToggleShopPanel
            call SocialButtonLogic.ToggleShopPanel
            frames 2
            show GalacticShopLogic
            " + OpenInventory + "call InventoryLogic.FilterOnItem 9\nshow InventoryLogic\n", out _);
        // With no category chosen the shop shows eight cards; category 1 shows two, one of them an
        // implant (Items/9/100) priced 30.
        Assert.Equal(8, ShopCards(views[0]));
        Assert.Equal(2, ShopCards(views[1]));
        Assert.Contains("ShopItemLogic(Clone)/m_priceText: 30\nGalacticShopLogic/m_shopItemsPanel/ShopItemLogic(Clone)/m_itemImage: [sprite Items/9/100]", views[1]);
        // The buy on card #9 leaves prenium at 100; the buy on card #3 then takes 30.
        Assert.Contains("m_preniumText: 100\n", views[2]);
        Assert.Contains("m_preniumText: 70\n", views[3]);
        // Closing and reopening the shop shows all eight cards again.
        Assert.Equal(8, ShopCards(views[4]));
        // The implant count rises from 4 to 5 after the buys.
        Assert.Contains("m_numberOfItemsText: 5\n", views[5]);
    }
}
