/*
 * Wraps WinForms labels so callers can enable, show and hide them through IElement, and, for the
 * link variant, observe clicks through ILinkLabel. LabelX never raises its UserChanged event.
 */
using System.Windows.Forms;
using static System.Drawing.Image;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using System.Drawing;
using System.Runtime.CompilerServices;
using System;

namespace Splash
{
	internal class LabelX : Label, IElement
	{
		public event EventHandler UserChanged;

		public LabelX() {
		}

		bool IElement.Enabled {
			get => Enabled;
			set => Enabled = value;
		}

		bool IElement.Visible {
			get => Visible;
			set => Visible = value;
		}
	}

	internal class LinkLabelX : LinkLabel, ILinkLabel, IElement
	{
		public event EventHandler UserChanged;

		public LinkLabelX() {
			// Each link click raises UserChanged with the clicking sender but empty args, so
			// listeners learn a click happened but not which link.
			LinkClicked += (s, e) => UserChanged?.Invoke(s, EventArgs.Empty);
		}

		/// <summary>
		/// Interface subscribers attach directly to the base LinkClicked event.
		/// </summary>
		event LinkLabelLinkClickedEventHandler ILinkLabel.LinkClicked {
			add => LinkClicked += value;
			remove => LinkClicked -= value;
		}

		bool IElement.Enabled {
			get => Enabled;
			set => Enabled = value;
		}

		bool IElement.Visible {
			get => Visible;
			set => Visible = value;
		}
	}
}
