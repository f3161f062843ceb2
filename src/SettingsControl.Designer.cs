using System.Windows.Forms;

namespace ImgurImageStorage
{
    partial class SettingsControl
    {
        private const string SIGN_OUT = "Sign out";

        internal RadioButton _anonymousRadioButton = new RadioButton { Text = "Anonymously", AutoSize = true };
        internal RadioButton _existingUserRadioButton = new RadioButton { Text = LocalResources.AsExistingUser, AutoSize = true };
        internal CheckBox _directLinkCheckBox = new CheckBox { Text = "Copy the direct link to the image", TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
        private Button _authorizeButton = new Button { Text = LocalResources.Authorize, AutoSize = true };
        internal Label _userNameLabel = new Label { AutoSize = true };

        private void InitializeComponent()
        {
            _authorizeButton.Click += OnAuthorizeClick;
            Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true, Controls = { new Label { Text = LocalResources.As, AutoSize = true }, _anonymousRadioButton, _existingUserRadioButton, _directLinkCheckBox, _authorizeButton, _userNameLabel } });
            AutoSize = true;
        }
    }
}
