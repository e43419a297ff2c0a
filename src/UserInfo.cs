namespace EvnoVel
{
    /// <summary>
    /// The user's login settings: address, credentials and the flags the service reports.
    /// </summary>
    public class UserInfo : BaseNode
    {
    }
}
