// Stands in for the host program's core library: the storage base class and settings control
// contract that the host loads plug-ins through.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using CloudShot.Core.Types;
using Newtonsoft.Json;

namespace CloudShot.Core.Interfaces
{
    public abstract class ImageStorage<TSettings> where TSettings : new()
    {
        public string Name { get; }
        public string Description { get; }
        public abstract Image Logo { get; }

        private string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HostCore", $"{Name}.json");

        protected ImageStorage(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public abstract Task<StorageSaveResult> SaveImage(byte[] data, string name);

        public abstract ISettingsControl CreateSettingsControl();

        public TSettings GetSettings()
        {
            return File.Exists(SettingsPath) ? JsonConvert.DeserializeObject<TSettings>(File.ReadAllText(SettingsPath)) : new TSettings();
        }

        public void SaveSettings(TSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
    }

    public interface ISettingsControl
    {
        Control Control { get; }
        void LoadSettings();
        void SaveSettings();
    }
}
