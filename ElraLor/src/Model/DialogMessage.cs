/*
 * Describes a dialog: title, detail, image, up to two buttons with text, color and boldness, and a
 * Result string. Unless set, CloseWhenBackgroundIsClicked is true and both buttons share the same
 * default text color.
 */
namespace ElraLor.Model
{
    public class DialogMessage
    {
        public string Title { get; set; }
        public string Detail { get; set; }
        public string ImageSource { get; set; }
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool Button1Visible { get; set; }
        public bool Button2Visible { get; set; }
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button1TextColor { get; set; } = "#FF5B6F81";
        public string Button2TextColor { get; set; } = "#FF5B6F81";
        public bool Button1IsBold { get; set; } = false;
        public bool Button2IsBold { get; set; } = false;

        public string Result { get; set; }
    }
}
