/*
 * Holds an image path and two text lines for one notification; Toaster.ShowToast puts Text1 and
 * Text2 into its two text fields.
 */
namespace FTP.Shared
{
    public class NotificationContent
    {
        public NotificationContent(string imagePath, string text1, string text2)
        {
            ImagePath = imagePath;
            Text1 = text1;
            Text2 = text2;
        }

        public string ImagePath { get; set; }

        public string Text1 { get; set; }

        public string Text2 { get; set; }
    }
}
