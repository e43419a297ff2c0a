namespace EvnoVel
{
    /// <summary>
    /// A Norroro menu of the ribbon, with its name, page and display settings.
    /// </summary>
    public class Menu : BaseNode
    {
    }
}
