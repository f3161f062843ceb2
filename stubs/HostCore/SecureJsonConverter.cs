// Stands in for the host program's core library: keeps a string setting protected for the current user.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace CloudShot.Core.Converters.Json
{
    public class SecureJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes((string)value), null, DataProtectionScope.CurrentUser);
            writer.WriteValue(Convert.ToBase64String(data));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
                return null;
            var data = ProtectedData.Unprotect(Convert.FromBase64String((string)reader.Value), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
