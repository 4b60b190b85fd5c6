/*
 * Two event-argument types: one carries a raw UI Automation event id, the other a caller's phone
 * number.
 */
using System;
using System.Runtime.CompilerServices;



public class UIAutomationEventArgs : EventArgs
{
    public int eventId { get; set; }
    public UIAutomationEventArgs(int eventID)
    {
        this.eventId = eventID;
    }


}

namespace TeamsWizard
{
    public class IncomingCallEventArgs : EventArgs 
    {
        public string phoneNumber { get; set; }
    }
}
