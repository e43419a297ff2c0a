// Stands in for the Office ribbon interfaces of Microsoft.Office.Core (office.dll, the Office
// shared type library), which is not on these machines. Only the members the add-in and the host
// example use are here: the host plays Office's part and calls them as Office does.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// What an add-in's ribbon object implements: Office asks it once per ribbon for the custom UI
    /// XML, then calls the callbacks that XML names on the same object.
    /// </summary>
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// The customUI XML for the ribbon named by RibbonID (for example
        /// "Microsoft.Outlook.Explorer"), or null when the add-in adds nothing to it.
        /// </summary>
        string GetCustomUI(string RibbonID);
    }

    /// <summary>
    /// Handed to the customUI's onLoad callback; the add-in keeps it to have its controls
    /// re-queried.
    /// </summary>
    public interface IRibbonUI
    {
        /// <summary>Every control of the add-in's ribbon is queried again through its callbacks.</summary>
        void Invalidate();

        /// <summary>The control with that id is queried again through its callbacks.</summary>
        void InvalidateControl(string ControlID);
    }

    /// <summary>
    /// The control a callback is called for.
    /// </summary>
    public interface IRibbonControl
    {
        /// <summary>The control's id attribute.</summary>
        string Id { get; }

        /// <summary>The window the ribbon belongs to (the Explorer in Outlook).</summary>
        object Context { get; }

        /// <summary>The control's tag attribute, empty when it has none.</summary>
        string Tag { get; }
    }
}
