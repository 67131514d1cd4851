/*
 * Lays out registered child controls inside a container by hand, in ascending Order, with each
 * docked control cutting a strip off the space left by earlier ones. Registration, side changes
 * and size or visibility changes only mark the layout dirty. A 50 ms timer then runs DoDocking
 * once unless Suspend is set, so a burst of changes causes a single pass. During a pass each
 * control's size comes from its size function, its fixed size or its preferred size, and the
 * control is placed with SetBounds rather than left docked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static Splash.Config;
using static Splash.Extensions;
using Drg = System.Drawing;

namespace Splash
{
    public class Docker
    {
        public const bool LOGLAYOUT = false;
        public bool Suspend = false;
        public event EventHandler<EventArgs> LayoutComplete;
        public event EventHandler<EventArgs> LayoutStarting;

        private class Item
        {
            public Control Control;
            public DockStyle Side;
            public int Order;
            /// <summary>
            /// Zero means measure the control or use its size function; a positive value is the
            /// strip thickness in pixels.
            /// </summary>
            public int FixedSize;
            /// <summary>
            /// Receives the length of the remaining region along the docked edge (height for Left
            /// or Right, width for Top or Bottom) and whether the side is Left or Right, and
            /// returns the strip thickness.
            /// </summary>
            public Func<int, bool, int> SizeFunction;

            public Item(Control control, int order, DockStyle side, int fixedSize = 0, Func<int, bool, int> sizeFunction = null)
            {
                if (fixedSize != 0 && SizeFunction != null)
                    throw new ArgumentException("Cannot specify size function and fixed size");
                Control = control;
                Side = side;
                Order = order;
                FixedSize = fixedSize;
                SizeFunction = sizeFunction;
            }

            /// <summary>
            /// True for Left and Right, where the size is a width.
            /// </summary>
            public bool Horizonal => Side == DockStyle.Left || Side == DockStyle.Right;
            public override string ToString()
            {
                return String.Format("{0}:{1} & {2}", Control.GetType(), Control.Name, Side);
            }
        }

        private Dictionary<Control, Item> m_Items = new Dictionary<Control, Item>();
        private readonly ContainerControl m_Container;
        private bool m_Dirty;
        private Timer m_tmrDirty;

        public Docker(ContainerControl container)
        {
            m_Container = container;
            container.ClientSizeChanged += DirtyEvent;
            container.VisibleChanged += DirtyEvent;
            // Resize marks the layout dirty directly, while ClientSizeChanged and VisibleChanged
            // go through DirtyEvent, which only reacts if the container is itself registered.
            container.Resize += delegate { SetDirty(); };
            // Controls removed from the container are unregistered so their handlers are detached.
            container.ControlRemoved += delegate (object s, ControlEventArgs e) { RemoveControl(e.Control); };
            m_tmrDirty = new Timer { Enabled = false, Interval = 50 };
            m_tmrDirty.Tick += delegate { if (!Suspend) DoDocking(); };
        }

        public void AddControl(Control control, int order, DockStyle side, int fixedSize = 0, Func<int, bool, int> sizeFunction = null)
        {
            if (fixedSize < -1)
                throw new System.ArgumentException("fixedSize");
            // First registration takes the control out of WinForms docking and auto-sizing, so
            // only DoDocking positions it, and hooks its resize and visibility changes.
            if (!m_Items.ContainsKey(control))
            {
                control.Dock = DockStyle.None;
                control.Resize += DirtyEvent;
                control.VisibleChanged += DirtyEvent;
                control.AutoSize = false;
            }
            else
            {
                Item existing = m_Items[control];
                // Re-registering with identical settings, including the same delegate, does
                // nothing and does not trigger a layout.
                if (existing.Order == order && existing.Side == side && existing.FixedSize == fixedSize && existing.SizeFunction == sizeFunction)
                    return;
            }
            m_Items[control] = new Item(control, order, side, fixedSize, sizeFunction);
            SetDirty();
        }

        public void RemoveControl(Control control)
        {
            if (!m_Items.ContainsKey(control))
                return;
            m_Items.Remove(control);
            control.Resize -= DirtyEvent;
            control.VisibleChanged -= DirtyEvent;
            SetDirty();
        }

        public void SetPosition(Control control, DockStyle side, int fixedSize = -1)
        {
            if (!m_Items.ContainsKey(control))
                throw new System.ArgumentException("control");
            if (side < 0)
                throw new System.ArgumentException("side");
            var item = m_Items[control];
            // A negative fixedSize means keep the current size, so only a change of side then
            // counts.
            if (item.Side == side)
                if (item.FixedSize == fixedSize || fixedSize < 0)
                    return; // no action
            item.Side = side;
            if (fixedSize >= 0)
                item.FixedSize = fixedSize;
            SetDirty();
        }

        public void SetPosition(Control control, Config.Sides side, int fixedSize = -1)
        {
            // Relies on Config.Sides values matching DockStyle values, because the cast converts
            // them directly.
            SetPosition(control, (DockStyle)side, fixedSize);
        }

        public bool HasControl(Control control)
        {
            return control != null && m_Items.ContainsKey(control);
        }

        public DockStyle GetPosition(Control control)
        {
            if (!m_Items.ContainsKey(control))
                throw new System.ArgumentException("control");
            return m_Items[control].Side;
        }

        public Func<int, bool, int> GetFunction(Control control)
        {
            return m_Items[control].SizeFunction;
        }

        private void DirtyEvent(object sender, EventArgs e)
        {
            Control instigator = (Control)sender;
            if (m_Items.ContainsKey(instigator))
                if (m_Items[instigator].Side != DockStyle.None)                                    // Blocks loop
                    SetDirty();
        }

        public void SetDirty()
        {
            // While a pass is pending m_Dirty stays true, so further changes, including the
            // resizes SetBounds causes during DoDocking, do not re-arm the timer. The flag is
            // cleared only at the end of the pass.
            if (!m_Dirty)
            {
                m_Dirty = true;
                m_tmrDirty.Enabled = true;
            }
        }

        public void DoDocking()
        {
            // A hidden container is not laid out, and clearing the flag lets the next SetDirty
            // schedule a fresh pass.
            if (!m_Container.Visible)
            {
                m_Dirty = false;
                m_tmrDirty.Enabled = false;
                return;
            }
            LayoutStarting?.Invoke(this, EventArgs.Empty);
            m_Container.SuspendLayout();
            foreach (var item in m_Items.Values)
                item.Control.SuspendLayout();
            try
            {
                System.Drawing.Rectangle region = new System.Drawing.Rectangle(System.Drawing.Point.Empty, m_Container.ClientSize);
                // Iterates a sorted snapshot, so lower Order values claim space first and changes
                // to the registry during the pass do not disturb the loop.
                foreach (var item in m_Items.OrderBy(I => I.Value.Order).Select(I => I.Value).ToArray())
                {
                    Control control = item.Control;
                    // Hidden controls and those with Side None take no space.
                    if (control.Visible)
                        if (item.Side != DockStyle.None)
                        {
                            control.Dock = item.Side;
                            int size;
                            if (item.SizeFunction != null)
                                size = item.SizeFunction(item.Horizonal ? region.Height : region.Width, item.Horizonal);
                            else if (item.FixedSize == 0)
                                size = item.Horizonal ? control.GetPreferredSize(new System.Drawing.Size(control.Width, region.Height)).Width
                                                      : control.GetPreferredSize(new System.Drawing.Size(region.Width, control.Height)).Height;
                            else
                                size = item.FixedSize;
                            // If measuring yields zero, the control's current width or height is
                            // kept.
                            if (size == 0)
                                size = item.Horizonal ? control.Width : control.Height;
                            control.Dock = DockStyle.None;     // Normal setting interferes with sizing & positioning
                            // For example, in an 800x600 client area a Top item of size 30 gets
                            // (0,0,800,30), leaving (0,30,800,570). A Left item of 200 then gets
                            // (0,30,200,570), leaving (200,30,600,570), which a Fill item takes
                            // whole.
                            switch (item.Side)
                            {
                                case DockStyle.Left:
                                    control.SetBounds(region.Left, region.Top, size, region.Height);
                                    region.X += size;
                                    region.Width -= size;
                                    break;
                                case DockStyle.Right:
                                    control.SetBounds(region.Right - size, region.Top, size, region.Height);
                                    region.Width -= size;
                                    break;
                                case DockStyle.Top:
                                    control.SetBounds(region.Left, region.Top, region.Width, size);
                                    region.Y += size;
                                    region.Height -= size;
                                    break;
                                case DockStyle.Bottom:
                                    control.SetBounds(region.Left, region.Bottom - size, region.Width, size);
                                    region.Height -= size;
                                    break;
                                case DockStyle.Fill:
                                    control.SetBounds(region);
                                    break;
                                default:
                                    // Any side other than the five handled here throws.
                                    throw new InvalidOperationException();
                            }
                        }
                }
            }
            finally
            {
                // Runs even if a size function or SetBounds throws, so layout is resumed, the
                // timer is stopped and LayoutComplete is raised.
                m_Container.ResumeLayout();
                foreach (var item in m_Items.Values)
                {
                    item.Control.ResumeLayout();
                    // FlowLayoutPanel controls are forced to reflow their contents for their new
                    // bounds.
                    if (item.Control is FlowLayoutPanel)
                        item.Control.PerformLayout();
                }
                m_tmrDirty.Enabled = false;
                m_Dirty = false;
                LayoutComplete?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
