/*
 * Watches UI Automation events for windows or notifications of one process. It looks in the
 * sender's element subtree for text shaped like an international phone number and raises
 * OnIncomingCall with it. The constructors store the settings and call subscribeEvent, which
 * creates the IUIAutomation instance. GetPhoneNumberFromNotifyWindow later takes its tree walker
 * from that instance, and Dispose uses it to remove the handlers. Each event reaches
 * OnUIAutomationEvent through a CUIAutomationEventHandler. There it is filtered by process id and,
 * depending on clientVersion, by element name or event id. The subtree search is then retried with
 * pauses, and the first "+digits" run is passed on.
 */
using System;
using System.Runtime.CompilerServices;

namespace TeamsWizard
{
    internal class Automation
    {
        /// <summary>
        /// Created in subscribeEvent; unsubscribeEvent and GetPhoneNumberFromNotifyWindow both go
        /// through this instance, so it must not be replaced while handlers are registered.
        /// </summary>
        Interop.UIAutomationClient.IUIAutomation automation;
        /// <summary>
        /// Picks the subscribed event (2 and above: notification, otherwise window opened) and
        /// which search branch in OnUIAutomationEvent may run; only exactly 1 enables the
        /// window-opened branch.
        /// </summary>
        int clientVersion = 0;
        /// <summary>
        /// Events are examined only when the sender reports this process id; a sender whose id
        /// cannot be read counts as 0, so it passes only if this field is also 0.
        /// </summary>
        int processId = 0;
        /// <summary>
        /// Any value above 0 logs each event, each search attempt and every element name visited by
        /// the tree walk.
        /// </summary>
        int debugLevel = 0;
        /// <summary>
        /// Milliseconds slept between search attempts; with four attempts and no sleep after the
        /// last, one event can block for up to 3 × 500 = 1500 ms plus the walks.
        /// </summary>
        int renderDelay = 500;
        /// <summary>
        /// For version 1, a window is searched only when its name contains this text; the
        /// handle-based constructor sets it to a fixed name.
        /// </summary>
        string processDescription = String.Empty;
        /// <summary>
        /// Only written to the debug log; it stays zero unless the handle-based constructor is
        /// used.
        /// </summary>
        IntPtr windowHandle = IntPtr.Zero;

        /// <summary>
        /// Raised synchronously from inside the automation callback, carrying the number as "+"
        /// followed by digits only.
        /// </summary>
        public event EventHandler<IncomingCallEventArgs> OnIncomingCall;

        /// <summary>
        /// Subscribes at once; subscribeEvent's result is discarded, so an instance can exist with
        /// no handler registered, which shows only in the log.
        /// </summary>
        public Automation(int ProcessId, string ProcessDescription, int ClientVersion, int DebugLevel)
        {
            this.processId = ProcessId;
            this.processDescription = ProcessDescription;
            this.clientVersion = ClientVersion;
            this.debugLevel = DebugLevel;
            this.subscribeEvent();
        }

        /// <summary>
        /// Same as the other constructor, except that the window handle is kept for logging and the
        /// process description is fixed.
        /// </summary>
        public Automation(int ProcessId, IntPtr WindowHandle, int ClientVersion, int DebugLevel)
        {
            this.processId = ProcessId;
            this.windowHandle = WindowHandle;
            this.processDescription = "Microsoft Teams";
            this.clientVersion = ClientVersion;
            this.debugLevel = DebugLevel;
            this.subscribeEvent();
        }


        /// <summary>
        /// Removes every handler registered through this instance's automation object; a failure is
        /// swallowed.
        /// </summary>
        public void Dispose()
        {
            this.unsubscribeEvent();
        }

        /// <summary>
        /// Client version 2 and above listens for notification events on the root's children; older
        /// clients listen for window-opened events across the whole desktop tree. Logs the exception
        /// and returns false if subscription throws.
        /// </summary>
        private bool subscribeEvent()
        {
            try
            {
                automation = new Interop.UIAutomationClient.CUIAutomationClass();
                Interop.UIAutomationClient.IUIAutomationElement root = automation.GetRootElement();
                CUIAutomationEventHandler handler = new CUIAutomationEventHandler();
                handler.OnUIAutomationEventHandler += (new EventHandler<UIAutomationEventArgs>(OnUIAutomationEvent));
                int UIA_Window_WindowOpenedEventId = 20016; // https://learn.microsoft.com/en-us/windows/win32/winauto/uiauto-automation-event-ids
                int UIA_NotificationEventId = 20035; // https://learn.microsoft.com/de-de/windows/win32/winauto/uiauto-automation-event-ids
                if (this.clientVersion >= 2)
                {
                    // Notification events are taken only from the root's direct children, the
                    // top-level windows.
                    automation.AddAutomationEventHandler(UIA_NotificationEventId, root, Interop.UIAutomationClient.TreeScope.TreeScope_Children, null, handler);
                }
                else
                {
                     // Window-opened events are taken from the root itself and from its entire
                     // subtree.
                     automation.AddAutomationEventHandler(UIA_Window_WindowOpenedEventId, root, Interop.UIAutomationClient.TreeScope.TreeScope_Children | Interop.UIAutomationClient.TreeScope.TreeScope_Descendants | Interop.UIAutomationClient.TreeScope.TreeScope_Element, null, handler);
                }
                Logger.Log("Events subscribed.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return false;
            }
        }

        private bool unsubscribeEvent()
        {
            try
            {
                // If subscribeEvent threw before automation was assigned, this throws, and false
                // is returned.
                automation.RemoveAllEventHandlers();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs for every subscribed event of every process, on the thread that delivers the
        /// callback. Everything is inside one try, so no exception reaches UI Automation, and a
        /// failure only logs.
        /// </summary>
        private void OnUIAutomationEvent(object src, UIAutomationEventArgs args)
        {
            try
            {
                // The adapter passes the sending element as the source, so this cast succeeds for
                // its events.
                Interop.UIAutomationClient.IUIAutomationElement senderEl = src as Interop.UIAutomationClient.IUIAutomationElement;
                var curName = String.Empty;
                // Stays empty unless a search succeeds, and then no incoming-call event is raised.
                var eventValue = String.Empty;
                int curProcessId = 0;
                try
                {
                    // Reading from an element that has already closed can throw; the id then stays
                    // 0.
                    curProcessId = senderEl.CurrentProcessId;
                }
                catch (Exception)
                {

                }

                if (curProcessId == this.processId)
                {
                    curName = senderEl.CurrentName;
                    if (this.debugLevel > 0)
                    { 
                        Logger.Log($"UIAutomation EventId: {args.eventId}, ProcessId: {curProcessId}, Value: {curName}, Process Description: {this.processDescription}, Window Handle: {this.windowHandle}");
                    }

                    // The version 2 branch recognises the notification host by its exact element
                    // name instead of by the event id.
                    if ((clientVersion >= 2) && (curName == "Microsoft Teams"))
                    {
                        // wait for rendering
                        for(int i=0; i <= 3; i++)
                        {
                            if (this.debugLevel > 0)
                            {
                                Logger.Log($"GetPhoneNumber Loop: {i}");
                            }
                            eventValue = GetPhoneNumberFromNotifyWindow(senderEl, 0);

                            if (!string.IsNullOrEmpty(eventValue))
                            {
                                break;
                            }
                            // Leaves after the fourth attempt so that no sleep follows the last
                            // search.
                            if (i >= 3)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(this.renderDelay);
                        }
                    }

                    // The version 1 branch needs exactly version 1, a window-opened event, and a
                    // window name containing processDescription.
                    if ((this.clientVersion == 1) && (args.eventId == Interop.UIAutomationClient.UIA_EventIds.UIA_Window_WindowOpenedEventId) && (curName.Contains(processDescription)))
                    {
                        // wait for rendering
                        for(int i=0; i <= 3; i++)
                        {
                            if (this.debugLevel > 0)
                            {
                                Logger.Log($"GetPhoneNumber Loop: {i}");
                            }
                            
                            eventValue = GetPhoneNumberFromNotifyWindow(senderEl, 0);
                            if (!string.IsNullOrEmpty(eventValue))
                            {
                                break;
                            }
                            if (i >= 3)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(this.renderDelay);
                        }
                    }
                }

                if (!String.IsNullOrEmpty(eventValue))
                {
                    // The value from GetPhoneNumberFromNotifyWindow already holds only "+" and
                    // digits, so the first match is normally the whole string, for example
                    // "+493012" stays "+493012".
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\+\d+");
                    System.Text.RegularExpressions.Match match = regex.Match(eventValue);
                    if (match.Success) {
                        eventValue = match.Value;
                        Logger.Log($"Incoming Call Event: CallerID found: {eventValue}");
                        var eventArgs = new IncomingCallEventArgs();
                        eventArgs.phoneNumber = eventValue;
                        onIncomingCall(eventArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"UIAutomationEvent: Exception {ex}");
            }
        }

        /// <summary>
        /// Depth-first pre-order search: each child's own name is tested before its subtree and its
        /// later siblings, and the first hit ends the whole walk. An exception is logged and
        /// returns empty for that level only, so the parent carries on with its next sibling.
        /// </summary>
        private string GetPhoneNumberFromNotifyWindow(Interop.UIAutomationClient.IUIAutomationElement rootElement, int level)
        {
            string phone = String.Empty;
            try
            {
                // Levels 0 to 16 are walked, so elements more than 17 steps below the starting
                // element are never reached.
                if (level > 16)
                {
                    return phone;
                }
                Interop.UIAutomationClient.IUIAutomationTreeWalker walker = this.automation.ControlViewWalker;
                Interop.UIAutomationClient.IUIAutomationElement childElement = walker.GetFirstChildElement(rootElement);

                while (childElement != null)
                {
                    if (this.debugLevel > 0)
                    {
                        Logger.Log($"{level}:{new string('.', level)}:{childElement.CurrentName}");
                    }

                    // The whole name must match: "+49 30-12" qualifies, "Call +49 30" does not,
                    // and a name holding brackets fails the pattern.
                    if ((childElement.CurrentName != null) && System.Text.RegularExpressions.Regex.IsMatch(childElement.CurrentName, @"^\+\d[\d\s\-]+$"))
                    {
                        if (this.debugLevel > 0)
                        {
                            Logger.Log($"GetPhoneNumber: Debug Info: {level}: {childElement.CurrentName}");
                        }

                        // "+49 30-12" becomes "+493012". The length check below counts the "+", so
                        // "+123" (four characters) is returned, while "+12" is skipped and the
                        // search goes on into its children.
                        var digits = System.Text.RegularExpressions.Regex.Replace(childElement.CurrentName, @"[\s\(\)\-]", "");

                        // only return phone numbers greater 3 digits
                        if (digits.Length >= 4)
                        {
                            return digits;
                        }
                    }

                    // query childs of childelement
                    phone = GetPhoneNumberFromNotifyWindow(childElement, level + 1);
                    if (!string.IsNullOrEmpty(phone))
                    {
                        return phone;
                    }

                    // try next sibling
                    childElement = walker.GetNextSiblingElement(childElement);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"GetPhoneNumber: Exception {ex}");
                return phone;
            }
            return phone;

        }

        protected virtual void onIncomingCall(IncomingCallEventArgs args)
        {
            // Copying the delegate first means an unsubscription between the null check and the
            // call cannot cause a null reference.
            EventHandler<IncomingCallEventArgs> handler = OnIncomingCall;
            handler?.Invoke(this, args);
        }
    }
}
