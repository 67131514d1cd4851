using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// The mouse pointer moved from the keyboard: Up/Right/Down/Left step it (by the step which MouseSmallStep/MediumStep/LargeStep
    /// choose), or with directional jumps move it to the nearest jump target that way; Jump0-7 move it to the targets numbered near it
    /// </summary>
    public partial class EditableView
    {
        private float m_PointerStep = (float)Config.MouseStepDefaults.Medium;
        private readonly List<JumpTarget> m_JumpTargets = new List<JumpTarget>();
        /// <summary>The jump targets labelled with their keys</summary>
        private readonly List<JumpTarget> m_JumpLabels = new List<JumpTarget>();

        internal void DoPointerVerb(Codes code)
        {
            AppliedConfig config = Globals.Root.CurrentConfig;
            switch (code)
            {
                case Codes.MouseSmallStep:
                    m_PointerStep = config.ReadInteger(Config.MouseStep_Small, (int)Config.MouseStepDefaults.Small);
                    return;
                case Codes.MouseMediumStep:
                    m_PointerStep = config.ReadInteger(Config.MouseStep_Medium, (int)Config.MouseStepDefaults.Medium);
                    return;
                case Codes.MouseLargeStep:
                    m_PointerStep = config.ReadInteger(Config.MouseStep_Large, (int)Config.MouseStepDefaults.Large);
                    return;
                case Codes.Up:
                case Codes.Right:
                case Codes.Down:
                case Codes.Left:
                    Size direction = code == Codes.Up ? new Size(0, -1) : code == Codes.Right ? new Size(1, 0) : code == Codes.Down ? new Size(0, 1) : new Size(-1, 0);
                    if ((Config.JumpTargetMode)config.ReadInteger(Config.Display_Jumps, (int)Config.JumpTargetMode.Off) == Config.JumpTargetMode.Directional)
                    {
                        Point mouse = m_MousePosition;
                        JumpTarget nearest = GenerateJumpTargets().FirstOrDefault(target => JumpTarget.DirectionValid(Geometry.VectorTo(mouse, DataToClient(target.Position)), direction));
                        if (nearest != null)
                        {
                            MovePointer(Geometry.ToPoint(DataToClient(nearest.Position)));
                            return;
                        }
                    }
                    MovePointer(new Point(m_MousePosition.X + direction.Width * (int)m_PointerStep, m_MousePosition.Y + direction.Height * (int)m_PointerStep));
                    return;
                default:
                    int index = code - Codes.Jump0;
                    if (m_JumpTargets.Count == 0)
                        ShowJumpTargets();
                    if (index >= 0 && index < m_JumpTargets.Count)
                        MovePointer(Geometry.ToPoint(DataToClient(m_JumpTargets[index].Position)));
                    return;
            }
        }

        /// <summary>Moves the pointer to the point (client coordinates) as if the mouse had moved there, and shows the jump targets from there</summary>
        private void MovePointer(Point client)
        {
            ActionUsingKeyboard = true;
            if (IsHandleCreated)
                Cursor.Position = PointToScreen(client);
            MouseMoveAt(client);
            ShowJumpTargets();
        }

        /// <summary>The vertices of the shapes and the grab spots of the selection, nearest the pointer first, none too close to it or to each other</summary>
        private List<JumpTarget> GenerateJumpTargets()
        {
            PointF mouse = ClientToData(m_MousePosition);
            List<JumpTarget> all = new List<JumpTarget>();
            foreach (Shape.GrabSpot spot in m_GrabSpots ?? new List<Shape.GrabSpot>())
                all.Add(new JumpTarget(spot, PixelsPerUnit, mouse));
            UserSocket floating = UserSocket.CreateForPoint(mouse);
            foreach (Shape shape in CurrentPage.Shapes)
                foreach (Target target in shape.GenerateTargets(floating) ?? new List<Target>())
                    if (target.Type == Target.Types.Vertex)
                        all.Add(new JumpTarget(target, PixelsPerUnit, mouse));
            all.Sort();
            List<JumpTarget> list = new List<JumpTarget>();
            foreach (JumpTarget target in all)
                if (target.Distance >= JumpTarget.MINIMUMDISTANCE / PixelsPerUnit && list.All(other => Geometry.DistanceBetween(other.Position, target.Position) >= JumpTarget.MINIMUMSEPARATION / PixelsPerUnit))
                    list.Add(target);
            return list;
        }

        /// <summary>Numbers the jump targets nearest the pointer, labelling each with the key which jumps to it (if the settings give one)</summary>
        private void ShowJumpTargets()
        {
            m_JumpTargets.Clear();
            m_JumpTargets.AddRange(GenerateJumpTargets().Take(JumpTarget.MAXIMUMNUMBER));
            m_JumpLabels.Clear();
            using (Graphics gr = CreateGraphics())
                for (int index = 0; index < m_JumpTargets.Count; index++)
                    if (Globals.Root.CurrentConfig.GetFirstKeyForAction(Verb.Find(Codes.Jump0 + index)) != Keys.None)
                    {
                        m_JumpTargets[index].Initialise(index, gr);
                        m_JumpLabels.Add(m_JumpTargets[index]);
                    }
            Invalidate();
        }

        private void DrawJumpTargets(Canvas canvas)
        {
            if (canvas is NetCanvas net)
                foreach (JumpTarget target in m_JumpLabels)
                    target.Draw(net.Underlying);
        }
    }
}
