using System;
using System.Collections.Generic;
using System.Linq;

namespace Splash.PDF.Graphics
{
    /// <summary>
    /// Definitions and information about PDF operators
    /// </summary>
    public class GfxOperator
    {
        /// <summary>
        /// Implictly return the operator in the Operators List
        /// for the given code. Operators defined in the same
        /// way as Codes above and GfxInterpreter
        /// </summary>
        /// <param name="code"></param>
        public static implicit operator GfxOperator(Codes code)
        {
            return List[(int)code];
        }

        /// <summary>
        /// Used to exclude unknown operators such as "ss"
        /// which appeared in a real PDF I possess
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public static bool Exists(string command)
        {
            return Operators.ContainsKey(command);
        }

        /// <summary>
        /// Builds the operator table, in the order of Codes
        /// </summary>
        static GfxOperator()
        {
            // Graphics state
            Add(new GfxOperator("q", Codes.q_PushState, Groups.State, 0, 0));
            Add(new GfxOperator("Q", Codes.Q_PullState, Groups.State, 0, 0));
            Add(new GfxOperator("cm", Codes.cm_AppendCTM, Groups.State, 6, 6));
            Add(new GfxOperator("w", Codes.w_LineWidth, Groups.State, 1, 1));
            Add(new GfxOperator("J", Codes.J_LineCap, Groups.State, 1, 1));
            Add(new GfxOperator("j", Codes.j_LineJoin, Groups.State, 1, 1));
            Add(new GfxOperator("M", Codes.M_MitreLimit, Groups.State, 1, 1));
            Add(new GfxOperator("d", Codes.d_DashPattern, Groups.State, 2, 2));
            Add(new GfxOperator("ri", Codes.ri_Intent, Groups.State, 1, 1));
            Add(new GfxOperator("i", Codes.i_Flatness, Groups.State, 1, 1));
            Add(new GfxOperator("gs", Codes.gs_StateDictionary, Groups.State, 1, 1));

            // Path construction
            Add(new GfxOperator("m", Codes.m_StartFigure, Groups.Path, 2, 2));
            Add(new GfxOperator("l", Codes.l_Line, Groups.Path, 2, 2));
            Add(new GfxOperator("c", Codes.c_CubicBezier, Groups.Path, 6, 6));
            Add(new GfxOperator("v", Codes.v_BezierUseStartAsControl, Groups.Path, 4, 4));
            Add(new GfxOperator("y", Codes.y_BezierUseEndAsControl, Groups.Path, 4, 4));
            Add(new GfxOperator("h", Codes.h_CloseFigure, Groups.Path, 0, 0));
            Add(new GfxOperator("re", Codes.re_Rectangle, Groups.Path, 4, 4));

            // Path painting
            Add(new GfxOperator("S", Codes.S_Stroke, Groups.PathPaint, 0, 0));
            Add(new GfxOperator("s", Codes.s_CloseStroke, Groups.PathPaint, 0, 0));
            Add(new GfxOperator("f", Codes.f_Fill, Groups.PathPaint, 0, 0));
            // "F" is an alias of "f"
            Operators.Add("F", Operators["f"]);
            Add(new GfxOperator("f*", Codes.fstar_FillEvenOdd, Groups.PathPaint, 0, 0));
            Add(new GfxOperator("B", Codes.B_FillStroke, Groups.PathPaint, 0, 0));
            Add(new GfxOperator("B*", Codes.Bstar_FillStrokeEvenOdd, Groups.PathPaint, 0, 0));
            Add(new GfxOperator("b", Codes.b_CloseFillStroke, Groups.PathPaint, 0, 0));
            Add(new GfxOperator("b*", Codes.bstar_CloseFillStrokeEvenOdd, Groups.PathPaint, 0, 0));
            Add(new GfxOperator("n", Codes.n_AbandonPath, Groups.Path, 0, 0));

            // Clipping
            Add(new GfxOperator("W", Codes.W_Clip, Groups.PathClip, 0, 0));
            Add(new GfxOperator("W*", Codes.Wstar_ClipEvenOdd, Groups.PathClip, 0, 0));

            // Shading
            Add(new GfxOperator("sh", Codes.sh_Shade, Groups.Object, 1, 1));

            // Colour
            Add(new GfxOperator("CS", Codes.CS_ColourSpaceStroke, Groups.Colour, 1, 1));
            Add(new GfxOperator("cs", Codes.cs_ColourSpaceFill, Groups.Colour, 1, 1));
            Add(new GfxOperator("SC", Codes.SC_ColourStroke, Groups.Colour, 1, 100));
            Add(new GfxOperator("sc", Codes.sc_ColourFill, Groups.Colour, 1, 100));
            Add(new GfxOperator("SCN", Codes.SCN_ColourExStroke, Groups.Colour, 1, 100));
            Add(new GfxOperator("scn", Codes.scn_ColourExFill, Groups.Colour, 1, 100));
            Add(new GfxOperator("G", Codes.G_GrayStroke, Groups.Colour, 1, 1));
            Add(new GfxOperator("g", Codes.g_GrayFill, Groups.Colour, 1, 1));
            Add(new GfxOperator("RG", Codes.RG_RGBStroke, Groups.Colour, 3, 3));
            Add(new GfxOperator("rg", Codes.rg_RGBFill, Groups.Colour, 3, 3));
            Add(new GfxOperator("K", Codes.K_CMYKStroke, Groups.Colour, 4, 4));
            Add(new GfxOperator("k", Codes.k_CMYKFill, Groups.Colour, 4, 4));

            // Text state
            Add(new GfxOperator("Tc", Codes.Tc_CharSpace, Groups.TextState, 1, 1));
            Add(new GfxOperator("Tw", Codes.Tw_WordSpace, Groups.TextState, 1, 1));
            Add(new GfxOperator("Tz", Codes.Tz_HorizontalScale, Groups.TextState, 1, 1));
            Add(new GfxOperator("TL", Codes.TL_Leading, Groups.TextState, 1, 1));
            Add(new GfxOperator("Tf", Codes.Tf_Font, Groups.TextState, 2, 2));
            Add(new GfxOperator("Tr", Codes.Tr_Render, Groups.TextState, 1, 1));
            Add(new GfxOperator("Ts", Codes.Ts_Rise, Groups.TextState, 1, 1));

            // Text objects, positioning and showing
            Add(new GfxOperator("BT", Codes.BT_BeginText, Groups.Text, 0, 0) { StateOnly = true });
            Add(new GfxOperator("ET", Codes.ET_EndText, Groups.Text, 0, 0) { StateOnly = true });
            Add(new GfxOperator("Td", Codes.Td_TextLine, Groups.Text, 2, 2));
            Add(new GfxOperator("TD", Codes.TD_TextLineSetLeading, Groups.Text, 2, 2));
            Add(new GfxOperator("Tm", Codes.Tm_TextMatrix, Groups.Text, 6, 6));
            Add(new GfxOperator("T*", Codes.Tstar_TextLineDefault, Groups.Text, 0, 0));
            Add(new GfxOperator("Tj", Codes.Tj_ShowString, Groups.Text, 1, 1));
            Add(new GfxOperator("'", Codes.SingleQuote_LineAndShowString, Groups.Text, 1, 1));
            Add(new GfxOperator("\"", Codes.DoubleQuote_ShowStringWithBellsAndWhistles, Groups.Text, 3, 3));
            Add(new GfxOperator("TJ", Codes.TJ_ShowStringWithPositioning, Groups.Text, 1, 1));

            // XObjects and inline images
            Add(new GfxOperator("Do", Codes.Do_Object, Groups.Object, 1, 1));
            Add(new GfxOperator("BI", Codes.BI_InlineImage, Groups.Object, 0, 1));

            // Marked content and compatibility
            Add(new GfxOperator("MP", Codes.MP_Marker, Groups.Other, 1, 1));
            Add(new GfxOperator("DP", Codes.DP_MarkerWithProps, Groups.Other, 2, 2));
            Add(new GfxOperator("BMC", Codes.BMC_BeginMarked, Groups.Other, 1, 1));
            Add(new GfxOperator("BDC", Codes.BDC_BeginMarkedWithProps, Groups.Other, 2, 2));
            Add(new GfxOperator("EMC", Codes.EMC_EndMarked, Groups.Other, 0, 0));
            Add(new GfxOperator("BX", Codes.BX_StartCompatibility, Groups.Other, 0, 0));
            Add(new GfxOperator("EX", Codes.EX_EndCompatibility, Groups.Other, 0, 0));

            // Type 3 fonts
            Add(new GfxOperator("d0", Codes.d0_Type3Font, Groups.Type3Font, 2, 2));
            Add(new GfxOperator("d1", Codes.d1_Type3Font, Groups.Type3Font, 6, 6));

            // Internal
            Add(new GfxOperator("SplashGroup", Codes.Splash_Group, Groups.Splash, 0, 0));
        }

        private GfxOperator(string command, Codes code, Groups eGroup, int min, int max)
        {
            // A basic parameter list
            Command = command;
            Code = code;
            Group = eGroup;
            MinimumParameters = min;
            MaximumParameters = max;
            switch (eGroup)
            {
                case Groups.TextState:
                case Groups.State:
                case Groups.Colour:
                case Groups.Other:
                    StateOnly = true;
                    break;
            }

        }

        /// <summary>
        /// Add an operator to the Operator list
        /// </summary>
        /// <param name="add"></param>
        private static void Add(GfxOperator add)
        {
            // Operators is a Dictionary
            Operators.Add(add.Command, add);
            // List is a basic List
            // This performs the actual addition
            // to List Operators
            if (List.Count() != (int)add.Code)
                throw new InvalidOperationException("GfxOperator out of sequence in List");

            List.Add(add);
        }
        /// <summary>
        /// Operator summary in plain English
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Code.ToString();
        }

        /// <summary>
        /// Enumeration of command encoding
        /// </summary>
        public enum Codes
        {
            q_PushState,
            Q_PullState,
            cm_AppendCTM,
            w_LineWidth,
            J_LineCap,
            j_LineJoin,
            M_MitreLimit,
            d_DashPattern,
            ri_Intent,
            i_Flatness,
            gs_StateDictionary,
            m_StartFigure,
            l_Line,
            c_CubicBezier,
            v_BezierUseStartAsControl,
            y_BezierUseEndAsControl,
            h_CloseFigure,
            re_Rectangle,
            S_Stroke,
            s_CloseStroke,
            f_Fill,
            fstar_FillEvenOdd,
            B_FillStroke,
            Bstar_FillStrokeEvenOdd,
            b_CloseFillStroke,
            bstar_CloseFillStrokeEvenOdd,
            n_AbandonPath,
            W_Clip,
            Wstar_ClipEvenOdd,
            sh_Shade,
            CS_ColourSpaceStroke,
            cs_ColourSpaceFill,
            SC_ColourStroke,
            sc_ColourFill,
            SCN_ColourExStroke,
            scn_ColourExFill,
            G_GrayStroke,
            g_GrayFill,
            RG_RGBStroke,
            rg_RGBFill,
            K_CMYKStroke,
            k_CMYKFill,
            Tc_CharSpace,
            Tw_WordSpace,
            Tz_HorizontalScale,
            TL_Leading,
            Tf_Font,
            Tr_Render,
            Ts_Rise,
            BT_BeginText,
            ET_EndText,
            Td_TextLine,
            TD_TextLineSetLeading,
            Tm_TextMatrix,
            Tstar_TextLineDefault,
            Tj_ShowString,
            SingleQuote_LineAndShowString,
            DoubleQuote_ShowStringWithBellsAndWhistles,
            TJ_ShowStringWithPositioning,
            Do_Object,
            BI_InlineImage,
            MP_Marker,
            DP_MarkerWithProps,
            BMC_BeginMarked,
            BDC_BeginMarkedWithProps,
            EMC_EndMarked,
            BX_StartCompatibility,
            EX_EndCompatibility,
            d0_Type3Font,
            d1_Type3Font,

            Splash_Group
        };

        /// <summary>
        /// Enumerated list of "operation types"
        /// It's not for Codes but is about operations
        /// General grouping - bit sets are techniques
        /// for combining types.
        /// </summary>
        [Flags]
        public enum Groups
        {
            State =0x1,
            Path = 0x2,
            PathPaint = 0x4,
            PathClip = 0x8,
            Colour = 0x10,
            TextState = 0x20,
            Text = 0x40,
            Other = 0x80,
            Object = 0x100,
            Type3Font = 0x200,
            Splash = 0x400
        }

        /// <summary>
        /// Instance of group enumeration above.
        /// Enables flags set in enumeration to be determined.
        /// </summary>
        public readonly Groups Group;

        /// <summary>
        /// Operator string as seen in commands
        /// </summary>
        public readonly string Command;

        /// <summary>
        /// Operator code enumerated type. Exact list entry code
        /// </summary>
        public readonly Codes Code;

        /// <summary>
        /// Gets whether this command affects the rendering
        /// graphics state (TRUE) or just draws (FALSE)
        /// </summary>
        public bool StateOnly { get; private set; }

        /// <summary>
        /// Minimum and maximum parameters to the command
        /// </summary>
        public readonly int MinimumParameters, MaximumParameters;

        /// <summary>
        /// Operator lookup based on operator command as text
        /// e.g. "cs", "SCN".
        /// </summary>
        public static readonly
            Dictionary<string, GfxOperator> Operators
            = new Dictionary<string, GfxOperator>();

        // Operator Command short summaries
        /*cm - append CTM (Current Transformation Matrix) from Parameters (transform state -> state)
q -  Push current state
Q - Pull current state
        */

        /// <summary>
        /// A list of operators, indexed by Codes
        /// </summary>
        private static readonly List<GfxOperator> List
            = new List<GfxOperator>();
    }
}
