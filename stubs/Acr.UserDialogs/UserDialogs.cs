// Stand-in for Acr.UserDialogs' API: the loading, alert and toast dialogs the app shows.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Gradient,
        None,
        Clear
    }

    public enum ToastPosition
    {
        Top,
        Bottom
    }

    public static class UserDialogs
    {
        /// The phone's hook: the platform sets its own implementation here.
        public static IUserDialogs Instance { get; set; } = new InMemoryUserDialogs();
    }

    /// <summary>
    /// This stub declares only Loading, Alert and Toast; the library's IUserDialogs also has calls
    /// such as ConfirmAsync, PromptAsync and ActionSheet.
    /// </summary>
    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        IDisposable Alert(string message, string title = null, string okText = null);

        IDisposable Toast(ToastConfig config);
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; }

        bool IsShowing { get; }

        void Hide();
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);

        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        /// Name of an image resource shown beside the message.
        public string Icon { get; set; }

        public ToastConfig SetDuration(int milliseconds)
        {
            Duration = TimeSpan.FromMilliseconds(milliseconds);
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }

        public ToastConfig SetIcon(string icon)
        {
            Icon = icon;
            return this;
        }
    }
}
