/*
 * Declares enums, an event delegate and an IDispatch callback interface for a COM client API. Each
 * one carries TypeIdentifier, so the runtime can match it to the same-named type of that API's
 * type library by scope GUID and full name. The declarations carry no logic. Their numeric values
 * and dispatch IDs must stay exactly as written, because COM passes only the numbers.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Office.Uc;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices; 

namespace Microsoft.Office.Uc
{
    #region Enums
    /// <summary>
    /// The raw variants sit at 256 and 257, apart from the 1–3 range used by the plain interfaces.
    /// </summary>
    [TypeIdentifier("B9AA1F11-F480-4054-A84E-B5D9277E40A8", "Microsoft.Office.Uc.OIInterface")]
    public enum OIInterface
    {
        oiInterfaceILyncClient = 1,
        oiInterfaceIAutomation = 2,
        oiInterfaceIInteropHelper = 3,
        oiInterfaceILyncClientRaw = 256,
        oiInterfaceIAutomationRaw = 257
    }

    /// <summary>
    /// Each value is a single bit, so modalities can be OR-ed together: instant message plus
    /// audio/video is 1 | 2 = 3.
    /// </summary>
    [TypeIdentifier("B9AA1F11-F480-4054-A84E-B5D9277E40A8", "Microsoft.Office.Uc.ModalityTypes")]
    public enum ModalityTypes
    {
        ucModalityNone = 0,
        ucModalityInstantMessage = 1,
        ucModalityAudioVideo = 2,
        ucModalityApplicationSharing = 4,
        ucModalityContentSharing = 8,
        ucModalityAppSharing = 0x10,
        ucModalityContent = 0x20
    }

    /// <summary>
    /// No values are given, so the members number 0 to 6 in declaration order; reordering or
    /// inserting a member changes what each received number means.
    /// </summary>
    [TypeIdentifier("B9AA1F11-F480-4054-A84E-B5D9277E40A8", "Microsoft.Office.Uc.ClientState")]
    public enum ClientState
    {
        ucClientStateUninitialized,
        ucClientStateSignedOut,
        ucClientStateSigningIn,
        ucClientStateSignedIn,
        ucClientStateSigningOut,
        ucClientStateShuttingDown,
        ucClientStateInitializing
    }

    /// <summary>
    /// These are bit flags from 1 to 0x10; None is 0 although it is listed last, and its position
    /// does not change its value.
    /// </summary>
    [TypeIdentifier("B9AA1F11-F480-4054-A84E-B5D9277E40A8", "Microsoft.Office.Uc.AutomationModalities")]
    public enum AutomationModalities
    {
        uiaConversationModeInstantMessage = 1,
        uiaConversationModeAudio = 2,
        uiaConversationModeVideo = 4,
        uiaConversationModeFileTransfer = 8,
        uiaConversationModeApplicationSharing = 0x10,
        uiaConversationModeNone = 0
    }
    #endregion

    #region Delegates

    /// <summary>
    /// Both arguments cross as COM interface pointers, giving the handler the contact that raised
    /// the event and the change data.
    /// </summary>
    [TypeIdentifier("B9AA1F11-F480-4054-A84E-B5D9277E40A8", "Microsoft.Office.Uc._IContactEvents_OnContactInformationChangedEventHandler")]
    public delegate void _IContactEvents_OnContactInformationChangedEventHandler([In][MarshalAs(UnmanagedType.Interface)] Contact _eventSource, [In][MarshalAs(UnmanagedType.Interface)] ContactInformationChangedEventData _eventData);
    #endregion

    #region Interface
    /// <summary>
    /// This interface is dispatch-only: calls arrive through IDispatch::Invoke by the DispId on
    /// each method, so those IDs, 250 to 255, decide which callback runs, not the method order.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("ABF012A2-2068-4B4D-80D7-6D386BA7C8A2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IContactsAndGroupsCallback
    {
        /// <summary>
        /// Each callback receives the ContactManager that ran the request and the
        /// AsynchronousOperation the call belongs to.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(250)]
        void OnSearch([In][MarshalAs(UnmanagedType.Interface)] ContactManager _source, [In][MarshalAs(UnmanagedType.Interface)] SearchResults _searchResults, [In][MarshalAs(UnmanagedType.Interface)] AsynchronousOperation _asyncOperation);
        /// <summary>
        /// 0xfb is 251; the lookup result arrives as a plain IDispatch object rather than a typed
        /// interface, so the handler gets it as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfb)]
        void OnLookup([In][MarshalAs(UnmanagedType.Interface)] ContactManager _source, [In][MarshalAs(UnmanagedType.IDispatch)] object _lookupResult, [In][MarshalAs(UnmanagedType.Interface)] AsynchronousOperation _asyncOperation);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfc)]
        void OnAddCustomGroup([In][MarshalAs(UnmanagedType.Interface)] ContactManager _source, [In][MarshalAs(UnmanagedType.Interface)] AsynchronousOperation _asyncOperation);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfd)]
        void OnAddDistributionGroup([In][MarshalAs(UnmanagedType.Interface)] ContactManager _source, [In][MarshalAs(UnmanagedType.Interface)] AsynchronousOperation _asyncOperation);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfe)]
        void OnRemoveGroup([In][MarshalAs(UnmanagedType.Interface)] ContactManager _source, [In][MarshalAs(UnmanagedType.Interface)] AsynchronousOperation _asyncOperation);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xff)]
        void OnRemoveContactFromAllGroups([In][MarshalAs(UnmanagedType.Interface)] ContactManager _source, [In][MarshalAs(UnmanagedType.Interface)] AsynchronousOperation _asyncOperation);
    }
    #endregion
}
