// Stands in for the Visual Studio Tools for Office runtime's Outlook add-in base
// (Microsoft.Office.Tools.Outlook, Microsoft.Office.Tools.Outlook.v4.0.Utilities.dll), which is not
// on these machines. Office loads a VSTO add-in by creating its ThisAddIn, handing it the
// Application, asking it for its ribbon object and raising Startup; it raises Shutdown when Outlook
// closes. Here the host (stubs/OutlookHost) or a test does Office's part through the public hooks
// below.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>
    /// The base of an Outlook add-in's ThisAddIn class.
    /// </summary>
    public abstract class OutlookAddInBase
    {
        /// <summary>
        /// The Outlook the add-in runs in. Office sets it before Startup is raised.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.Application Application { get; set; }

        /// <summary>Raised once the add-in is loaded.</summary>
        public event EventHandler Startup;

        /// <summary>Raised when Outlook closes, before it saves and quits.</summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// Overridden by an add-in that customizes the ribbon; null adds nothing.
        /// </summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        /// <summary>
        /// Office's hook: raises Startup.
        /// </summary>
        public void OnStartup()
        {
            EventHandler handler = Startup;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Office's hook: raises Shutdown.
        /// </summary>
        public void OnShutdown()
        {
            EventHandler handler = Shutdown;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Office's hook: the add-in's ribbon object, from CreateRibbonExtensibilityObject.
        /// </summary>
        public IRibbonExtensibility GetRibbonExtensibilityObject()
        {
            return CreateRibbonExtensibilityObject();
        }
    }
}
