using System.Windows.Forms;

namespace ImgurImageStorage
{
    partial class SettingsControl
    {
        private FlowLayoutPanel _panel;
        private Label _asLabel;
        private RadioButton _anonymousRadioButton;
        private RadioButton _existingUserRadioButton;
        private CheckBox _directLinkCheckBox;
        private Button _authorizeButton;
        private Label _userNameLabel;
        private Button _signOutButton;

        private void InitializeComponent()
        {
            _panel = new FlowLayoutPanel { Name = nameof(_panel), Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            _asLabel = new Label { Name = nameof(_asLabel), Text = LocalResources.As, AutoSize = true };
            _anonymousRadioButton = new RadioButton { Name = nameof(_anonymousRadioButton), Text = "Anonymously", AutoSize = true };
            _existingUserRadioButton = new RadioButton { Name = nameof(_existingUserRadioButton), Text = LocalResources.AsExistingUser, AutoSize = true };
            _directLinkCheckBox = new CheckBox { Name = nameof(_directLinkCheckBox), Text = "Copy the direct link to the image", TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
            _authorizeButton = new Button { Name = nameof(_authorizeButton), Text = LocalResources.Authorize, AutoSize = true };
            _userNameLabel = new Label { Name = nameof(_userNameLabel), AutoSize = true };
            _signOutButton = new Button { Name = nameof(_signOutButton), Text = "Sign out", AutoSize = true };
            _authorizeButton.Click += OnAuthorizeClick;
            _signOutButton.Click += OnSignOutClick;
            _panel.Controls.AddRange(new Control[] { _asLabel, _anonymousRadioButton, _existingUserRadioButton, _directLinkCheckBox, _authorizeButton, _userNameLabel, _signOutButton });
            Controls.Add(_panel);
            Name = nameof(SettingsControl);
            AutoSize = true;
        }
    }
}
