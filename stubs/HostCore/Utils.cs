// Stands in for the host program's core library: helpers for resources, random data and the browser.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Security.Cryptography;

namespace CloudShot.Core.Utils
{
    public class DpiResourcesManager
    {
        private readonly ResourceManager _resourceManager;

        public DpiResourcesManager(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public Image GetImage(string name)
        {
            float dpi;
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                dpi = graphics.DpiX;
            var suffix = dpi >= 192 ? "_192" : dpi >= 144 ? "_144" : dpi >= 120 ? "_120" : "";
            return (Image)_resourceManager.GetObject(name + suffix);
        }
    }

    public static class Base64Utils
    {
        public static string GenerateRandomDataBase64Url(int byteCount)
        {
            var data = new byte[byteCount];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(data);
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public static class Sys
    {
        public static void OpenInBrowser(string url)
        {
            Process.Start(new ProcessStartInfo("xdg-open", $"\"{url}\"") { UseShellExecute = false });
        }
    }
}
