using System;
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// Explains that a setting cannot be changed at the level being edited because a level which takes priority sets it,
    /// listing those levels; OK goes to the one chosen (DefinedLevel)
    /// </summary>
    internal class frmConfigLocked : FormX
    {
        private readonly ListBox lstLevels = new ListBox { Location = new Point(12, 40), Size = new Size(376, 108), IntegralHeight = false };
        private readonly Button btnOK = new Button { Text = "[Config_Locked_Go]", Location = new Point(208, 160), Size = new Size(90, 26), Enabled = false };

        /// <summary>The level chosen, which sets the value</summary>
        public Config.Levels DefinedLevel { get; private set; } = Config.Levels._Unknown;

        /// <param name="configs">The config of each level (indexed by the level; null where there is none)</param>
        /// <param name="currentLevel">The level being edited</param>
        public frmConfigLocked(Config[] configs, string key, Users user, Guid activityID, Config.Levels currentLevel)
        {
            Text = "[Config_Locked]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 198);
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(304, 160), Size = new Size(84, 26) };
            Controls.AddRange(new Control[] { new Label { Text = "[Config_Locked_Info]", AutoSize = true, Location = new Point(12, 12) }, lstLevels, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            for (Config.Levels level = Config.Levels._First; level < currentLevel && (int)level < configs.Length; level++)
            {
                if (configs[(int)level]?.HasValue(key) == true)
                    lstLevels.Items.Add(new frmEditConfig.LevelItem(level, EditContext.GetLevelText(level, user, activityID) + " = " + configs[(int)level].ReadString(key)));
            }
            lstLevels.SelectedIndexChanged += (s, e) => btnOK.Enabled = lstLevels.SelectedIndex >= 0;
            if (lstLevels.Items.Count > 0)
                lstLevels.SelectedIndex = 0;
            btnOK.Click += (s, e) =>
            {
                DefinedLevel = ((frmEditConfig.LevelItem)lstLevels.SelectedItem).Level;
                DialogResult = DialogResult.OK;
            };
            InitialiseX();
        }
    }
}
