/*
 * Connects the storage's stored settings to the designer-built controls. LoadSettings copies the
 * anonymous flag, the direct-link flag and the user name into the controls. SaveSettings writes
 * the two flags back into freshly read settings. The authorize button signs in when no user name
 * is stored and signs out otherwise, then redraws the user line.
 */
using System;
using System.Windows.Forms;
using CloudShot.Core.Interfaces;
using CloudShot.Core.Utils;

namespace ImgurImageStorage
{
    public partial class SettingsControl : UserControl, ISettingsControl
    {
        private readonly ImgurStorage _storage;

        public SettingsControl(ImgurStorage storage)
        {
            _storage = storage;
            InitializeComponent();
            _directLinkCheckBox.Image = new DpiResourcesManager(LocalResources.ResourceManager).GetImage(nameof(LocalResources.paste));
        }

        public void LoadSettings()
        {
            var settings = _storage.GetSettings();
            _anonymousRadioButton.Checked = settings.IsAnonymous;
            _existingUserRadioButton.Checked = !settings.IsAnonymous;
            _directLinkCheckBox.Checked = settings.IsDirectLink;
            ShowUser(settings.UserName);
        }

        public void SaveSettings()
        {
            // Starting from the stored settings keeps the values this control does not edit, such
            // as the user name, which a new settings object would lose.
            var settings = _storage.GetSettings();
            settings.IsAnonymous = _anonymousRadioButton.Checked;
            settings.IsDirectLink = _directLinkCheckBox.Checked;
            _storage.SaveSettings(settings);
        }

        private void ShowUser(string userName)
        {
            _userNameLabel.Text = userName;
            // A null name means nobody is signed in, so the button offers sign-in; any other name,
            // even an empty one, makes it offer sign-out.
            _authorizeButton.Text = userName == null ? LocalResources.Authorize : SIGN_OUT;
        }

        private async void OnAuthorizeClick(object sender, EventArgs e)
        {
            if (_storage.GetSettings().UserName == null)
                await _storage.SignIn();
            else
                _storage.SignOut();
            // The label is read back from the stored settings, so it shows whatever SignIn or
            // SignOut saved.
            ShowUser(_storage.GetSettings().UserName);
        }
    }
}
