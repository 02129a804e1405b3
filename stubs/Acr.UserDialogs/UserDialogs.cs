// Stand-in for the Acr.UserDialogs package (not served here): loading, alert, toast and confirm
// dialogs, kept as data that the phone host shows and answers.
//
// Host hooks (static on UserDialogs):
//   event Action<DialogEntry> Shown          raised for each loading/hide/alert/toast/confirm.
//   IReadOnlyList<DialogEntry> Log           every entry so far; ClearLog() empties it.
//   bool IsLoading, string LoadingText       the loading overlay now on screen.
//   ConfirmRequest PendingConfirm            the confirm on top (null if none); its Message,
//                                            Title, OkText, CancelText.
//   bool Answer(bool yes)                    answers the confirm on top; false if none is open.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public enum DialogKind { Loading, Hide, Alert, Toast, Confirm }

    public class DialogEntry
    {
        public DialogEntry(DialogKind kind, string text, string title = null)
        {
            Kind = kind; Text = text; Title = title;
        }
        public DialogKind Kind { get; }
        public string Text { get; }
        public string Title { get; }
        public override string ToString()
        {
            return Kind + ": " + (string.IsNullOrEmpty(Title) ? "" : Title + " - ") + Text;
        }
    }

    public class ConfirmRequest
    {
        internal readonly TaskCompletionSource<bool> Source = new TaskCompletionSource<bool>();
        public string Message { get; internal set; }
        public string Title { get; internal set; }
        public string OkText { get; internal set; }
        public string CancelText { get; internal set; }
        public Task<bool> Task { get { return Source.Task; } }
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Toast(string message, TimeSpan? dismissTimer = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
    }

    public static class UserDialogs
    {
        static readonly object gate = new object();
        static readonly List<DialogEntry> log = new List<DialogEntry>();
        static readonly List<ConfirmRequest> confirms = new List<ConfirmRequest>();

        public static IUserDialogs Instance { get; set; } = new HostUserDialogs();

        public static event Action<DialogEntry> Shown;

        public static bool IsLoading { get; private set; }
        public static string LoadingText { get; private set; }

        public static IReadOnlyList<DialogEntry> Log
        {
            get { lock (gate) return log.ToArray(); }
        }

        public static void ClearLog()
        {
            lock (gate) log.Clear();
        }

        public static ConfirmRequest PendingConfirm
        {
            get { lock (gate) return confirms.Count == 0 ? null : confirms[confirms.Count - 1]; }
        }

        public static bool Answer(bool yes)
        {
            ConfirmRequest top;
            lock (gate)
            {
                if (confirms.Count == 0)
                    return false;
                top = confirms[confirms.Count - 1];
                confirms.RemoveAt(confirms.Count - 1);
            }
            top.Source.TrySetResult(yes);
            return true;
        }

        static void Add(DialogEntry entry)
        {
            lock (gate) log.Add(entry);
            Shown?.Invoke(entry);
        }

        class Nothing : IDisposable
        {
            /// <summary>
            /// Disposing what Alert or Toast returns does nothing in this stub, whereas in
            /// Acr.UserDialogs it dismisses the dialog on screen.
            /// </summary>
            public void Dispose() { }
        }

        class HostUserDialogs : IUserDialogs
        {
            /// <summary>
            /// The mask type is ignored here, while Acr.UserDialogs uses it to choose the overlay
            /// behind the loading indicator.
            /// </summary>
            public void ShowLoading(string title = null, MaskType? maskType = null)
            {
                IsLoading = true;
                LoadingText = title;
                Add(new DialogEntry(DialogKind.Loading, title));
            }

            public void HideLoading()
            {
                if (!IsLoading)
                    return;
                IsLoading = false;
                LoadingText = null;
                Add(new DialogEntry(DialogKind.Hide, null));
            }

            /// <summary>
            /// okText is not kept in the entry here, while Acr.UserDialogs puts it on the alert's
            /// button.
            /// </summary>
            public IDisposable Alert(string message, string title = null, string okText = null)
            {
                Add(new DialogEntry(DialogKind.Alert, message, title));
                return new Nothing();
            }

            public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
            {
                // dismissTimer is ignored here; in Acr.UserDialogs it sets how long the toast
                // stays on screen.
                Add(new DialogEntry(DialogKind.Toast, message));
                return new Nothing();
            }

            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
            {
                var request = new ConfirmRequest { Message = message, Title = title, OkText = okText, CancelText = cancelText };
                lock (gate) confirms.Add(request);
                Add(new DialogEntry(DialogKind.Confirm, message, title));
                return request.Task;
            }
        }
    }
}
