/*
 * Runs the Imgur storage without a host program. With the argument "settings", it shows the
 * storage's settings control in a dialog, loading the settings first and saving them only when the
 * dialog closes with OK. With any other argument, it treats the first argument as an image path,
 * uploads that file under its file name and prints either the link or the result code and message.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CloudShot.Core.Types;
using ImgurImageStorage;

namespace ExampleHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var storage = new ImgurStorage();
            if (args[0] == "settings")
            {
                var settingsControl = storage.CreateSettingsControl();
                settingsControl.LoadSettings();
                var form = new Form { Text = storage.Name, AutoSize = true };
                form.Controls.Add(new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Fill, AutoSize = true, Controls = { new PictureBox { Image = storage.Logo }, new Label { Text = storage.Description, AutoSize = true }, (Control)settingsControl, new Button { Text = "OK", DialogResult = DialogResult.OK } } });
                // Only the button whose DialogResult is OK makes ShowDialog return OK, so closing
                // the window any other way leaves the stored settings as they were.
                if (form.ShowDialog() == DialogResult.OK)
                    settingsControl.SaveSettings();
                return;
            }

            // Blocking on the upload with no message loop: its continuations must not wait for one.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            // GetResult rethrows the upload's own exception, not an AggregateException.
            var result = storage.SaveImage(File.ReadAllBytes(args[0]), Path.GetFileName(args[0])).GetAwaiter().GetResult();
            Console.WriteLine(result.Code == SavingResultCode.Success ? result.Link : $"{result.Code}: {result.Message}");
        }
    }
}
