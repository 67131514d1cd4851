namespace Splash.Functions
{
    /// <summary>
    /// Opens the settings editor at the user's level
    /// </summary>
    internal class ConfigUser : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            ConfigEdit.frmEditConfig.EditConfig(Config.Levels.User, Action.CurrentDocument, false);
        }

        public override bool MightOpenModalDialog { get { return true; } }
    }
}
