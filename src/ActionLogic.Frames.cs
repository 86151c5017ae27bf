using UnityEngine;

/// <summary>
/// Base for all queued battle actions. The frame counter drives each action's timeline and is reset
/// only by the route action.
/// </summary>
public partial class ActionLogic
{
    // Current frame of action logic
    public int m_currentFrameNumber = 0;

}
