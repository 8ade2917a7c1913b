// Stands in for Acr.UserDialogs (not served here): the action sheet, toast and loading indicator that the shared code
// shows. They go to the host through Elronia.Stubs.PhoneHost: an action sheet is a request whose answer runs the
// chosen option's action, a toast is a notice, the loading indicator is PhoneHost.Loading.
using System;
using System.Collections.Generic;
using System.Linq;
using Elronia.Stubs;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        None
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; }
        public Action Action { get; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public bool UseBottomSheet { get; set; }
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        // The icon is for a drawn sheet; the host's text screen shows the option's text only.
        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public System.Drawing.Color BackgroundColor { get; set; }
        public System.Drawing.Color MessageTextColor { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public interface IUserDialogs
    {
        void ActionSheet(ActionSheetConfig config);
        void Toast(ToastConfig config);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Shows the sheet and returns at once; the chosen option's action runs when the user answers.</summary>
        public async void ActionSheet(ActionSheetConfig config)
        {
            var options = config.Options.ToList();
            var choices = options.Select(o => o.Text).ToList();
            if (config.Cancel != null)
                choices.Add(config.Cancel.Text);
            var answer = await PhoneHost.Ask("action sheet", config.Title, choices);
            var chosen = options.FirstOrDefault(o => o.Text == answer) ?? config.Cancel;
            chosen?.Action?.Invoke();
        }

        public void Toast(ToastConfig config) => PhoneHost.Notify("toast", config.Message);

        public void ShowLoading(string title = null, MaskType? maskType = null) => PhoneHost.Loading = title ?? string.Empty;

        public void HideLoading() => PhoneHost.Loading = null;
    }
}
