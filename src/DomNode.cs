namespace EvnoVel
{
    /// <summary>
    /// A plain settings node, such as GeneralAppSettings.
    /// </summary>
    public class DomNode : BaseNode
    {
    }
}
