// Stand-in for the Office core type library (office.dll, namespace Microsoft.Office.Core): the
// COM add-in list, the command bar button and command bar, and MsoButtonState, as the add-in uses
// them, plus small in-memory classes behind the interfaces that a host fills in. Plain managed
// objects, not COM objects.
using System;
using System.Collections.Generic;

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

    /// <summary>One registered COM add-in.</summary>
    public class OfficeCOMAddIn : COMAddIn
    {
        public OfficeCOMAddIn(string progId, string description, string guid, bool connect)
        {
            ProgId = progId;
            Description = description;
            Guid = guid;
            Connect = connect;
        }

        public bool Connect { get; set; }

        public string Description { get; private set; }

        public string Guid { get; private set; }

        public string ProgId { get; private set; }
    }

    /// <summary>
    /// The host's list of COM add-ins. Item takes a 1-based position or a ProgId and throws, as
    /// Office does, when nothing matches.
    /// </summary>
    public class OfficeCOMAddIns : COMAddIns
    {
        private readonly List<OfficeCOMAddIn> addIns = new List<OfficeCOMAddIn>();

        public int Count
        {
            get { return addIns.Count; }
        }

        public OfficeCOMAddIn Add(string progId, string description, string guid, bool connect)
        {
            var addIn = new OfficeCOMAddIn(progId, description, guid, connect);
            addIns.Add(addIn);
            return addIn;
        }

        public COMAddIn Item(ref object Index)
        {
            if (Index is string progId)
            {
                foreach (var addIn in addIns)
                {
                    if (string.Equals(addIn.ProgId, progId, StringComparison.OrdinalIgnoreCase))
                        return addIn;
                }
                throw new ArgumentException("No COM add-in with ProgId " + progId + ".");
            }
            int position = Convert.ToInt32(Index);
            if (position < 1 || position > addIns.Count)
                throw new IndexOutOfRangeException("COM add-in index " + position + " is out of range.");
            return addIns[position - 1];
        }
    }

    /// <summary>A command bar of an explorer or inspector window (Parent is that window).</summary>
    public class OfficeCommandBar : CommandBar
    {
        public OfficeCommandBar(string name, object parent)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; private set; }

        public object Parent { get; private set; }
    }

    /// <summary>A button on a command bar; OnAction holds the name of a macro run on click.</summary>
    public class OfficeCommandBarButton : CommandBarButton
    {
        public OfficeCommandBarButton(CommandBar parent)
        {
            Parent = parent;
        }

        public string OnAction { get; set; }

        public CommandBar Parent { get; private set; }
    }
}
