/// <summary>
/// Named by InventoryItemLogic's `using static Constants;`; no name is resolved through it yet.
/// </summary>
public static class Constants { }
