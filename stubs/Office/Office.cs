// Stand-in for the Office core type library (office.dll, namespace Microsoft.Office.Core): the
// COM add-in list, the command bar button and command bar, and MsoButtonState, as the add-in uses
// them, plus the host's COM add-in list, which is empty: no host registers an add-in. Plain
// managed objects, not COM objects.
using System;

namespace Microsoft.Office.Core
{
    public enum MsoButtonState
    {
        msoButtonUp = 0,
        msoButtonDown = -1
    }

    public interface COMAddIn
    {
        bool Connect { get; }
        string Description { get; }
        string Guid { get; }
        string ProgId { get; }
    }

    public interface COMAddIns
    {
        int Count { get; }
        COMAddIn Item(ref object Index);
    }

    public interface CommandBar
    {
        string Name { get; }
        object Parent { get; }
    }

    public interface _CommandBarButton
    {
        string OnAction { get; set; }
        CommandBar Parent { get; }
    }

    public interface CommandBarButton : _CommandBarButton
    {
    }

    /// <summary>
    /// The host's list of COM add-ins, which is empty. Item throws, as Office does when nothing
    /// matches.
    /// </summary>
    public class OfficeCOMAddIns : COMAddIns
    {
        public int Count
        {
            get { return 0; }
        }

        public COMAddIn Item(ref object Index)
        {
            throw new IndexOutOfRangeException("COM add-in index " + Convert.ToInt32(Index) + " is out of range.");
        }
    }
}
