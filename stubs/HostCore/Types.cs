// Stands in for the host program's core library: the result of saving an image.
using System;

namespace CloudShot.Core.Types
{
    public enum SavingResultCode
    {
        Success,
        Cancelled,
        NetworkError
    }

    public class StorageSaveResult
    {
        public SavingResultCode Code { get; }
        public string Name { get; }
        public string Link { get; }
        public string Message { get; }

        public StorageSaveResult(string name, string link)
        {
            Code = SavingResultCode.Success;
            Name = name;
            Link = link;
        }

        public StorageSaveResult(SavingResultCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public StorageSaveResult(SavingResultCode code, Exception exception) : this(code, exception.Message)
        {
        }
    }
}
