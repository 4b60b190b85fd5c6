/*
 * Adapts the COM automation event interface to a .NET event, raising OnUIAutomationEventHandler
 * with the sender element as source and the event id wrapped in the arguments.
 */
using Interop.UIAutomationClient;
using System;

namespace TeamsWizard
{
    internal class CUIAutomationEventHandler : IUIAutomationEventHandler
    {
        public event EventHandler<UIAutomationEventArgs> OnUIAutomationEventHandler;

        void IUIAutomationEventHandler.HandleAutomationEvent(IUIAutomationElement sender, int eventId)
        {
            OnUIAutomationEventHandler?.Invoke(sender, new UIAutomationEventArgs(eventId));
        }
    }
}
