// Stand-in for Acr.UserDialogs (the phone's dialogs): each dialog is written to the console and kept in Shown;
// action sheets and confirms take their answer from Answers, which a test or a driver fills (empty: cancel / false).
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        IDisposable Alert(string message, string title = null, string okText = null);
    }

    public class AlertConfig
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public string OkText { get; set; }
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();
        public static ConcurrentQueue<string> Shown { get; } = new ConcurrentQueue<string>();

        private static void Show(string kind, string title, string message)
        {
            var text = (title == null ? "" : title + ": ") + message;
            Shown.Enqueue(text);
            Console.WriteLine("[" + kind + "] " + text);
        }

        /// <summary>
        /// Returns at once with the next queued answer, or the cancel text when the queue is empty.
        /// In Acr.UserDialogs the task completes only when the user taps a button.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            Show("action sheet", title, string.Join(" | ", buttons) + " | " + cancel);
            var answer = Answers.TryDequeue(out var given) ? given : cancel;
            return Task.FromResult(answer);
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            return AlertAsync(config.Message, config.Title, config.OkText, cancelToken);
        }

        /// <summary>
        /// Completes at once and is true only when the queued answer equals okText. Acr.UserDialogs
        /// instead waits for the user's choice.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            Show("confirm", title, message);
            var answer = Answers.TryDequeue(out var given) && given == okText;
            return Task.FromResult(answer);
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Show("alert", title, message);
            return new CancellationTokenSource();
        }
    }
}
