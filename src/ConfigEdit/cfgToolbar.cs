/*
 * Lets the user choose which verbs appear on the toolbar by moving them between an "available"
 * tree and an "on toolbar" tree. Each verb's choice is a boolean under
 * Config.ToolbarIncludeKey(code), written to the current level through Context. AddToolbarAction
 * decides which tree a verb goes in and keeps each tree sorted by code. OnDisplay fills the trees
 * only when both are empty, so every handler that changes settings in bulk clears both trees first
 * and then refills them. Each handler reports what it changed through WrittenToCurrent.
 */
using FreeImageAPI;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Splash.ConfigEdit
{
    partial class cfgToolbar : MainConfigPage
	{

		public cfgToolbar()
		{

			//This call is required by the designer.
			InitializeComponent();

			//Add any initialization after the InitializeComponent() call

            Strings.AutoLink(lnkSpecialsNote);

        }




        /// <summary>
        /// Clearing both trees makes the next OnDisplay rebuild them for the new level.
        /// </summary>
        public override void OnLevelChanged()
        {
            base.OnLevelChanged();
            tvToolbarAvailable.Nodes.Clear();
            tvToolbarExisting.Nodes.Clear();
        }

        public override void OnDisplay()
		{
			base.OnDisplay();
			FillingWhile(() =>
			{
				ctrActionSelect.EnsureImageList();
				// Both trees share the action image list, so the ImageKey set on each node in
				// AddToolbarAction resolves in either tree.
				tvToolbarExisting.ImageList = tvToolbarAvailable.ImageList = ctrActionSelect.ActionImageList;

				// An empty pair of trees is the signal to rebuild; a refill on every display would
				// lose the current selection.
				if (tvToolbarAvailable.Nodes.Count == 0 && tvToolbarExisting.Nodes.Count == 0)
					FillToolbarLists();

				btnToolbarAdd.Enabled = false;
				btnToolbarRemove.Enabled = false;

				// The note stays salmon while the toolbar or its verbs are hidden, and takes the
				// page's normal background only when both are shown.
				lblToolbarDisplayNote.BackColor = Color.LightSalmon;
				if (!m_Applied.ShowAreaSimple("Show_Toolbar"))
				{
					lblToolbarDisplayNote.Text = Strings.Item("Config_ToolbarHidden");
				}
				else if (!m_Applied.ReadBoolean("Show_ToolbarVerbs", true))
				{
					lblToolbarDisplayNote.Text = Strings.Item("Config_ToolbarVerbsHidden");
				}
				else
				{
					lblToolbarDisplayNote.Text = Strings.Item("Config_ToolbarHideAll");
					lblToolbarDisplayNote.BackColor = BackColor;
				}

				chkToolbarOnlyExplicit.Visible = (Context.Level == Config.Levels.DocumentUser);
				// Toolbar_OnlyExplicit is kept only in a DocumentUser main set and is removed from
				// any other.
				if (Context.MainSet.Level != Config.Levels.DocumentUser)
					Context.MainSet.Config.RemoveValue("Toolbar_OnlyExplicit");
				// chkToolbarOnlyExplicit_CheckedChanged returns early while Filling is true, so
				// this assignment writes nothing.
				chkToolbarOnlyExplicit.Checked = Context.ReadBoolean("Toolbar_OnlyExplicit") == true;

				lblToolbarExplicitWarning.Visible = Context.Level != Config.Levels.DocumentUser && Context.MainSet.PreviousApplied.ReadBoolean("Toolbar_OnlyExplicit", false);

			});

		}

		private void FillToolbarLists()
		{

			// Every enum code that has a verb is offered, except None, NextDocument and
			// PreviousDocument.
			foreach (Functions.Codes code in Enum.GetValues(typeof(Functions.Codes)))
			{
				if (Functions.Verb.Find(code) != null)
				{
					switch (code)
					{
						case Functions.Codes.None:
						case Functions.Codes.NextDocument:
						case Functions.Codes.PreviousDocument:
							continue;
					}
					AddToolbarAction(code);
				}
			}
		}

		private void AddToolbarAction(Functions.Codes code)
		{
			// Verbs with no 32-pixel image are left out of both trees.
			Image image = GUIUtilities.VariableSizeImage("Verb", "_" + code, 32);
			if (image == null)
				return;
			string name = Strings.Item("Verb_" + code).Replace("&", "");


			string includeKey = Config.ToolbarIncludeKey(code);
			bool selected = m_Applied.ReadBoolean(includeKey, frmMain.DEFAULTTOOLBAR.Contains(code));
			// At DocumentUser level with OnlyExplicit set, only this level's own value counts, and
			// a missing value means not selected.
			if (Context.Level == Config.Levels.DocumentUser)
			{
				if (Context.ReadBoolean("Toolbar_OnlyExplicit") == true)
					selected = Context.ReadBoolean(includeKey) == true;
			}

			TreeNodeCollection nodes = (selected ? tvToolbarExisting.Nodes : tvToolbarAvailable.Nodes);
			// The search filters only the available tree, by case-insensitive substring, so verbs
			// already on the toolbar always stay visible.
			if (!selected && txtToolbarSearch.Text.Length > 0 && !name.ToLower().Contains(txtToolbarSearch.Text.ToLower()))
				return;

			// The loop walks back from the end while the previous node's code is larger. For
			// example, with tags 2, 5 and 9 and code 6, insertAt goes from 3 to 2, which gives 2,
			// 5, 6, 9.
			int insertAt = nodes.Count;
			while (insertAt > 0 && (Functions.Codes)nodes[insertAt - 1].Tag > code)
				insertAt -= 1;

			// The node key is the code name, so the add and remove handlers can select the node
			// again by name.
			var node = nodes.Insert(insertAt, code.ToString(), name);
			node.ImageKey = ctrActionSelect.GetActionImageName(Functions.Verb.Find(code), m_Applied);
			node.SelectedImageKey = node.ImageKey;
			node.Tag = (int)code;
			// Greyed nodes come from a previous level, and GetToolbarSelection returns None for
			// them, so the buttons stay disabled.
			if (Context.PreviousApplied(includeKey).HasValue(includeKey))
				node.ForeColor = Color.LightGray;
        }

        public void tvToolbarAvailable_AfterSelect(object sender, EventArgs e)
        {
            btnToolbarAdd.Enabled = GetToolbarSelection((TreeView)sender) != Functions.Codes.None;
        }

        public void tvToolbarExisting_AfterSelect(object sender, EventArgs e)
        {
            btnToolbarRemove.Enabled = GetToolbarSelection((TreeView)sender) != Functions.Codes.None;
        }

        private Functions.Codes GetToolbarSelection(TreeView tv)
        {

            TreeNode node = tv.SelectedNode;
            if (node == null)
                return Functions.Codes.None;
            Functions.Codes code = (Functions.Codes)Utilities.IntVal(node.Tag.ToString());
            string includeKey = Config.ToolbarIncludeKey(code);
            if (Context.PreviousApplied(includeKey).HasValue(includeKey))
                return Functions.Codes.None; // Added at a higher level than the setting. Not removable here.
            return code;

        }

            public void btnToolbarAdd_Click(object sender, EventArgs e)
		{
            Functions.Codes code = GetToolbarSelection(tvToolbarAvailable);
            if (code == Functions.Codes.None)
				return;
			string includeKey = Config.ToolbarIncludeKey(code);
			Context.Write(includeKey, true.ToString());

			// Removing the node and adding the verb again places it in code order in the other
			// tree.
			tvToolbarAvailable.Nodes.Remove(tvToolbarAvailable.SelectedNode);
			AddToolbarAction(code);
			tvToolbarExisting.SelectedNode = tvToolbarExisting.Nodes[code.ToString()];

			WrittenToCurrent(includeKey);
		}


		public void btnToolbarRemove_Click(object sender, EventArgs e)
		{
            Functions.Codes code = GetToolbarSelection(tvToolbarExisting);
            if (code == Functions.Codes.None)
				return;
			string includeKey = Config.ToolbarIncludeKey(code);
			// For example, a default-toolbar verb with no lower-level value reads true here, so
			// false is written instead of the value being removed.
			if (!(Context.SubsequentApplied(includeKey).ReadBooleanAsNullable(includeKey) ?? frmMain.DEFAULTTOOLBAR.Contains(code)))
				Context.RemoveValue(includeKey); // No value in a lower level. Can remove it now.
			else
				Context.Write(includeKey, false); // Must clear value by setting false now; won't work when a lower level goes back to default with no value

			tvToolbarExisting.Nodes.Remove(tvToolbarExisting.SelectedNode);
			AddToolbarAction(code);
			tvToolbarAvailable.SelectedNode = tvToolbarAvailable.Nodes[code.ToString()];

			WrittenToCurrent(includeKey);

		}


		public void lnkToolbarReset_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{

            // The list is copied before the loop because RemoveValue changes the key collection.
            List<string> list = Context.MainSet.Config.Keys.Where(key => key.StartsWith("TBShow_")).ToList();
            foreach (string key in list)
				Context.RemoveValue(key);
            tvToolbarAvailable.Nodes.Clear();
            tvToolbarExisting.Nodes.Clear();
            OnDisplay();
            WrittenToCurrent(list);

		}


		public void lnkToolbarClear_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{

			// Greyed nodes set at a previous level also get false written at this level.
			foreach (TreeNode node in tvToolbarExisting.Nodes)
			{
				Functions.Codes code = (Functions.Codes)Utilities.IntVal(node.Tag.ToString());
				Context.Write(Config.ToolbarIncludeKey(code), false.ToString());
			}

            tvToolbarAvailable.Nodes.Clear();
            tvToolbarExisting.Nodes.Clear();
            OnDisplay();
            WrittenToCurrent("");

        }


		public void chkToolbarOnlyExplicit_CheckedChanged(object sender, EventArgs e)
		{
			if (Filling || Context.Level != Config.Levels.DocumentUser)
				return;

            List<string> writtenKeys = new List<string>();

            if (!chkToolbarOnlyExplicit.Checked)
			{
				Context.RemoveValue("Toolbar_OnlyExplicit");
				// After the flag is cleared, an include value is dropped when lower levels would
				// show the verb anyway.
				foreach (TreeNode node in tvToolbarExisting.Nodes)
				{
					Functions.Codes code = (Functions.Codes)Utilities.IntVal(node.Tag.ToString());
					string includeKey = Config.ToolbarIncludeKey(code);
					if (Context.SubsequentApplied(includeKey).ReadBoolean(includeKey, false))
						Context.RemoveValue(includeKey);
				}
			}
			else
			{
				Context.Write("Toolbar_OnlyExplicit", true);
				// Writing true for every verb now on the toolbar makes the explicit list start out
				// matching what is shown.
				foreach (TreeNode node in tvToolbarExisting.Nodes)
				{
					Functions.Codes code = (Functions.Codes)Utilities.IntVal(node.Tag.ToString());
					string includeKey = Config.ToolbarIncludeKey(code);
					Context.Write(includeKey, true);
					writtenKeys.Add(includeKey);
				}
			}


            WrittenToCurrent(writtenKeys);


        }


		public void txtToolbarSearch_TextChanged(object sender, EventArgs e)
		{
			// Turning the timer off and on restarts its countdown, so the lists are rebuilt only
			// after typing pauses for the full interval.
			tmrSearch.Enabled = false;
			tmrSearch.Enabled = true;
		}

		public void tmrSearch_Tick(object sender, EventArgs e)
		{
			// The timer is stopped first so that each pause in typing rebuilds the lists once.
			tmrSearch.Enabled = false;
			tvToolbarAvailable.Nodes.Clear();
			tvToolbarExisting.Nodes.Clear();
			FillToolbarLists();
		}

        private void lnkSpecialsNote_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Switches the editor to the Features section.
            Form.Section = frmEditConfig.Sections.Features;
        }
    }
}
