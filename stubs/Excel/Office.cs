// Stand-in for Excel (the host): the Microsoft.Office.Core command bar members that the add-in
// calls. The stand-in's window shows the command bars as its menu and tool strips.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>Raised by a bar or control whenever it changes, so the window can redraw.</summary>
    public class CommandBarControl
    {
        internal CommandBarControls Owner;
        public string Caption { get { return caption; } set { caption = value; Changed(); } }
        public string Tag { get; set; }
        public string TooltipText { get { return tooltip; } set { tooltip = value; Changed(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        /// <summary>
        /// Temporary is ignored here. In Office, true deletes the control for the current session
        /// only.
        /// </summary>
        public void Delete(object Temporary = null) { if (Owner != null) Owner.Remove(this); }
        internal void Changed() { if (Owner != null) Owner.Changed(); }
        string caption = "", tooltip = "";
        bool enabled = true;
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;
        public MsoButtonState State { get { return state; } set { state = value; Changed(); } }
        public MsoButtonStyle Style { get; set; }
        public int FaceId { get; set; }
        /// <summary>The face pasted from the clipboard's image, shown by the window.</summary>
        public System.Drawing.Image Face { get; private set; }
        public void PasteFace()
        {
            Face = System.Windows.Forms.Clipboard.GetImage();
            Changed();
        }
        /// <summary>What a click on the button does in Excel: raises Click.</summary>
        public void Execute()
        {
            bool cancel = false;
            if (Click != null) Click(this, ref cancel);
        }
        MsoButtonState state;
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup() { Controls = new CommandBarControls(this); }
        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls : IEnumerable<CommandBarControl>
    {
        readonly List<CommandBarControl> list = new List<CommandBarControl>();
        readonly object parent;
        internal CommandBarControls(object parent) { this.parent = parent; }

        public int Count { get { return list.Count; } }

        /// <summary>By 1-based index or by caption; throws when there is none, as Excel does.</summary>
        public CommandBarControl this[object index]
        {
            get
            {
                if (index is int) return list[(int)index - 1];
                string name = index.ToString();
                CommandBarControl c = list.Find(x => x.Caption.Replace("&", "") == name);
                if (c == null) throw new ArgumentException("No control " + name);
                return c;
            }
        }

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl c;
            // Any Type other than msoControlPopup gives a button here, whereas Office builds edit,
            // combo and other control types. Id, Parameter and Temporary are ignored, so an Id
            // does not copy a built-in Office control.
            if (Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup)
                c = new CommandBarPopup();
            else
                c = new CommandBarButton();
            c.Owner = this;
            if (Before is int && (int)Before >= 1 && (int)Before <= list.Count)
                list.Insert((int)Before - 1, c);
            else
                list.Add(c);
            Changed();
            return c;
        }

        internal void Remove(CommandBarControl c) { list.Remove(c); Changed(); }

        internal void Changed()
        {
            if (parent is CommandBarControl) ((CommandBarControl)parent).Changed();
            else if (parent is CommandBar) ((CommandBar)parent).Changed();
        }

        public IEnumerator<CommandBarControl> GetEnumerator() { return list.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    public class CommandBar
    {
        internal CommandBars Owner;
        public CommandBar(string name) { Name = name; Controls = new CommandBarControls(this); }
        public string Name { get; private set; }
        public CommandBarControls Controls { get; private set; }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public MsoBarPosition Position { get; set; } = MsoBarPosition.msoBarTop;
        public int Left { get; set; }
        public int Top { get; set; }
        public int RowIndex { get; set; }
        public void Delete() { if (Owner != null) Owner.Remove(this); }
        internal void Changed() { if (Owner != null) Owner.Changed(); }
        bool visible = true;
    }

    public class CommandBars : IEnumerable<CommandBar>
    {
        readonly List<CommandBar> list = new List<CommandBar>();
        /// <summary>Raised after any bar, control or state changes.</summary>
        public event EventHandler BarsChanged;

        public CommandBar this[object name]
        {
            get
            {
                // An integer index is compared as text with bar names, so an index of 1 throws
                // unless a bar is named "1". Office's CommandBars also takes a 1-based number.
                CommandBar b = list.Find(x => x.Name == name.ToString());
                if (b == null) throw new ArgumentException("No command bar " + name);
                return b;
            }
        }

        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            // MenuBar and Temporary are ignored. In Office, MenuBar true makes the new bar replace
            // the active menu bar.
            CommandBar b = new CommandBar(Name == null ? "Custom " + (list.Count + 1) : Name.ToString());
            if (Position is MsoBarPosition) b.Position = (MsoBarPosition)Position;
            b.Owner = this;
            list.Add(b);
            Changed();
            return b;
        }

        internal void Remove(CommandBar b) { list.Remove(b); Changed(); }
        internal void Changed() { if (BarsChanged != null) BarsChanged(this, EventArgs.Empty); }

        public IEnumerator<CommandBar> GetEnumerator() { return list.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }
}
