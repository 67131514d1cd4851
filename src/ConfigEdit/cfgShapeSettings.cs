/*
 * Settings page for shape options. The constructor builds the controls and registers the
 * ruler-tick radio set, and OnLevelChanged reloads every control from the current configuration
 * level. nudRadiusStep_ValueChanged writes the radius step back, returning early while Filling is
 * set so that values loaded during a reload are not stored again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
	internal partial class cfgShapeSettings : MainConfigPage
	{

		public cfgShapeSettings()
		{
			InitializeComponent();
			InitialiseRadioSet(flowRulerTicks, "Ruler_Ticks");
		}

		public override void OnLevelChanged()
		{
			base.OnLevelChanged();
			FillingWhile(()=>
			{
			FillThreeCheck(chkNumberGridSingle, "NumberGrid_Single", false, true, "");
			FillThreeCheck(chkDecimalBetween, "Decimal_Between", true, true, "");
			ApplyDocumentBothOnly(chkDecimalBetween, infoDecimalBetween);
			FillThreeCheck(chkNumberGridMoveMouse, "NumberGrid_MouseMove", true, true, "");
			FillThreeCheck(chkHundredGridZero, "HundredGrid_Zero", false, true, "");
			FillThreeCheck(chkNumberLineSound, "NumberLine_Sound", false, true, "");
			FillThreeCheck(chkSplatterShapeOnly, "Splatter_ShapeOnly", false, true, "");
			FillThreeCheck(chkTransformCopy, "Transform_Copy", false, true, "");
			FillThreeCheck(chkTallyGrid, "Tally_AlwaysGrid", true, true, "");
			FillThreeCheck(chkPieProtractor, "Pie_Protractor", false, true, "");
			FillRadioSet(flowRulerTicks, "Ruler_Ticks", Config.Ruler_Ticks_Default);
				// A stored value outside the control's 0.5 to 10 range makes the Value setter
				// throw, so the catch falls back to 1.
				try
				{
					nudRadiusStep.Value = (decimal) m_Applied.ReadSingle("Radius_Step", 1.0f);
				}
				catch (Exception)
				{
					nudRadiusStep.Value = 1M;
				}
			SetMarginAndTip(nudRadiusStep, "Radius_Step", false, false);
			// The radius step can only be edited when no earlier applied level already holds a
			// value, and the note is shown only while it is editable.
			pnlRadiusStep.Enabled = ! Context.PreviousApplied("Radius_Step").HasValue("Radius_Step");
			lblRadiusStepNote.Visible = pnlRadiusStep.Enabled;
			FillThreeCheck(chkNumberBlockUseAutoColour, "NumberBlock_UseAutoColour", true, true, "");
			FillThreeCheck(chkGeodreieckMeasure, "Geodreieck_Measure", false, true, "");
			FillThreeCheck(chkGeodreieckTargetPlace, "Geodreieck_TargetPlace", true, true, "");
			});
		}

		public override void OnDisplay()
		{
			base.OnDisplay();
			chkSplatterShapeOnly.Visible = Context.Level == Config.Levels.DocumentUser | Context.Level == Config.Levels._Auto;
		}

		public void nudRadiusStep_ValueChanged(object sender, EventArgs e)
		{
			if (Filling)
			{
				return;
			}
			// If the new value matches what the subsequent level yields, the key is removed
			// instead of written, so this level stores only differences. For example, with prev
			// 1.0, picking 1.0 removes the key and picking 1.5 writes 1.5.
			float prev = this.Context.SubsequentApplied("Radius_Step").ReadSingle("Radius_Step", 1.0f);
			if ((float) nudRadiusStep.Value == prev)
			{
				this.Context.RemoveValue("Radius_Step", false);
			}
			else
			{
				this.Context.Write("Radius_Step", (float) nudRadiusStep.Value);
			}
			WrittenToCurrent("Radius_Step");
		}
	}
}
