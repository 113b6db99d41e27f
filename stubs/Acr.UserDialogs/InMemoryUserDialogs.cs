// Stand-in for Acr.UserDialogs' platform implementation: keeps what is on screen in memory, for a phone to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class InMemoryUserDialogs : IUserDialogs
    {
        readonly List<Shown> shown = new List<Shown>();

        /// What is on screen now, oldest first: "Loading: title", "Alert: title: message", "Toast: message".
        public IList<string> Screen
        {
            get
            {
                lock (shown)
                {
                    return shown.Select(s => s.Text).ToList();
                }
            }
        }

        /// <summary>
        /// This stub ignores onCancel, cancelText and maskType, so no cancel button appears and
        /// onCancel never runs. Acr.UserDialogs shows a cancel button that calls onCancel.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new Shown(this, title, "Loading: " + title);
            return show ? dialog.Show() : dialog;
        }

        /// <summary>
        /// This stub ignores okText, and the alert stays until disposed. Acr.UserDialogs shows an
        /// OK button, and a tap on it closes the alert.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return new Shown(this, title, $"Alert: {title}: {message}").Show();
        }

        public IDisposable Toast(ToastConfig config)
        {
            var toast = new Shown(this, config.Message, "Toast: " + config.Message).Show();
            Task.Delay(config.Duration).ContinueWith(_ => toast.Hide());
            return toast;
        }

        // One dialog or toast; it stays on screen until hidden or disposed.
        class Shown : IProgressDialog
        {
            readonly InMemoryUserDialogs owner;

            public Shown(InMemoryUserDialogs owner, string title, string text)
            {
                this.owner = owner;
                Title = title;
                Text = text;
            }

            public string Title { get; }

            public string Text { get; }

            public bool IsShowing { get; private set; }

            public Shown Show()
            {
                lock (owner.shown)
                {
                    owner.shown.Add(this);
                    IsShowing = true;
                }
                return this;
            }

            public void Hide()
            {
                lock (owner.shown)
                {
                    owner.shown.Remove(this);
                    IsShowing = false;
                }
            }

            public void Dispose()
            {
                Hide();
            }
        }
    }
}
