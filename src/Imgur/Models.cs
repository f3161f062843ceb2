namespace ImgurImageStorage.Imgur
{
    public class DataResponse<T>
    {
        public T Data { get; set; }
    }

    public class ImageModel
    {
        public string Id { get; set; }
        public string Link { get; set; }
    }

    public class AccountModel
    {
        public string Url { get; set; }
    }
}
