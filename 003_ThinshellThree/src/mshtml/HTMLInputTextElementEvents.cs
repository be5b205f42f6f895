/*
 * Embedded COM interop types that let managed code handle click and focus-out events raised by an
 * HTML text input element.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows.Threading;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using mshtml;

namespace mshtml
{
    /// <summary>
    /// Dispatched through IDispatch, so each member is matched by its DispId rather than its
    /// position.
    /// </summary>
    [ComImport, Guid("3050F2A7-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier]
    public interface HTMLInputTextElementEvents
    {
        /// <summary>
        /// -600 is the standard click dispatch id; PreserveSig returns the bool directly instead of
        /// an HRESULT.
        /// </summary>
        [PreserveSig, DispId(-600)]
        bool onclick();

        [PreserveSig, DispId(1049)]
        void onfocusout();
    }

    /// <summary>
    /// ComEventInterface routes handler subscriptions to the source interface above.
    /// </summary>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLInputTextElementEvents_Event"), ComEventInterface(typeof(HTMLInputTextElementEvents), typeof(HTMLInputTextElementEvents))]
    public interface HTMLInputTextElementEvents_Event
    {
        // Events
        event HTMLInputTextElementEvents_onclickEventHandler onclick;

        event HTMLInputTextElementEvents_onfocusoutEventHandler onfocusout;
    }

    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLInputTextElementEvents_onclickEventHandler")]
    public delegate bool HTMLInputTextElementEvents_onclickEventHandler();

    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLInputTextElementEvents_onfocusoutEventHandler")]
    public delegate void HTMLInputTextElementEvents_onfocusoutEventHandler();
}
