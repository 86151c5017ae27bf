public partial class ActionLogic
{
    protected string m_fleetId;
    protected bool m_isAttacker;

    public ActionLogic()
    {
    }

    /// <summary>
    /// Stores both values for the getters below; the parameterless constructor leaves them null and
    /// false.
    /// </summary>
    public ActionLogic(string fleetId, bool isAttacker)
    {
        m_fleetId = fleetId;
        m_isAttacker = isAttacker;
    }

    public string GetFleetId()
    {
        return m_fleetId;
    }

    public bool GetIsAttacker()
    {
        return m_isAttacker;
    }
}
