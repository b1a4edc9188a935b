/*
 * Registers the license settings panel with the Smart Client options dialog under the
 * SyvaNexSettingsPanel id. It creates a fresh SyvaNexSettingsPanelControl each time the panel is
 * opened. The license itself is saved by that control's own Save button, not through
 * TrySaveChanges.
 */
using VideoOS.Platform.Client;
using System.Windows.Controls;
using System;

namespace SyvaNex.Client
{
    public class SyvaNexSettingsPanelPlugin : SettingsPanelPlugin
    {
        private UserControl _userControl;

        public override Guid Id
        {
            get { return SyvaNexDefinition.SyvaNexSettingsPanel; }
        }

        public override string Title
        {
            get { return "GALLENIA Time Lapse"; }
        }

        public override void Close()
        {
        }

        public override void CloseUserControl()
        {
            // Drops the reference so that the next GenerateUserControl call builds a new control.
            _userControl = null;
        }

        public override UserControl GenerateUserControl()
        {
            _userControl = new SyvaNexSettingsPanelControl(this);
            return _userControl;
        }

        public override void Init()
        {
            LoadProperties(false);
        }

        public override bool TrySaveChanges(out string errorMessage)
        {
            // Always reports success with an empty message; the license key is written to disk by
            // the control's Save button, not here.
            SaveProperties(false);
            errorMessage = string.Empty;
            return true;
        }
    }
}
