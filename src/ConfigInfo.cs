namespace EvnoVel
{
    /// <summary>
    /// The add-in's settings: calendar, contact, logging and connection options.
    /// </summary>
    public class ConfigInfo : BaseNode
    {
    }
}
