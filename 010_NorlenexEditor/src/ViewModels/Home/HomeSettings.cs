/*
 * Constants that set the feedback form limits: text lengths, an image count of 0 to 3, and a
 * maximum image size of 2000 by 2000 pixels used when scaling uploads.
 */
namespace norlenex.Editor.ViewModels.Home
{
    public class HomeSettings
    {
        public const int MinFeedBackTitleLength = 1;
        public const int MaxFeedBackTitleLength = 100;
        public const int MinFeedBackContentLength = 1;
        public const int MaxFeedBackContentLength = 500;
        public const int MinFeedBackContactLength = 1;
        public const int MaxFeedBackContactLength = 50;
        public const int MinFeedBackImagesCount = 0;
        public const int MaxFeedBackImagesCount = 3;
        public const int MaxFeedBackImageWidth = 2000;
        public const int MaxFeedBackImageHeight = 2000;
    }
}
