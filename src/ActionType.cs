namespace EvnoVel
{
    /// <summary>
    /// A Norroro action type, with its name and objectid.
    /// </summary>
    public class ActionType : BaseNode
    {
    }
}
