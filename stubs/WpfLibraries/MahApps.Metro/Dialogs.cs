// Stand-in for MahApps.Metro (MahApps.Metro.Controls.Dialogs) so the WPF app compiles where the real package can't be had; only the members the app uses.
// No dialog is drawn. ShowMessageAsync completes at once: Affirmative when the dialog has only the
// affirmative button (the one answer a user could give), otherwise Negative, so nothing the
// dialog guards is done. ShowLoginAsync never completes, as a login dialog nobody answers.
// DialogParticipation.Register is the attached property views set to their view model.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative = 0,
        AffirmativeAndNegative = 1
    }

    public enum MessageDialogResult
    {
        Negative = 0,
        Affirmative = 1
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";

        public string NegativeButtonText { get; set; } = "Cancel";

        public bool AnimateShow { get; set; } = true;

        public bool AnimateHide { get; set; } = true;

        public double DialogTitleFontSize { get; set; } = double.NaN;
    }

    public class LoginDialogSettings : MetroDialogSettings
    {
        public string UsernameWatermark { get; set; } = "Username...";

        public string PasswordWatermark { get; set; } = "Password...";

        public bool EnablePasswordPreview { get; set; }

        public Visibility RememberCheckBoxVisibility { get; set; } = Visibility.Collapsed;
    }

    public class LoginDialogData
    {
        public string Username { get; internal set; }

        public string Password { get; internal set; }
    }

    public interface IDialogCoordinator
    {
        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);

        Task<LoginDialogData> ShowLoginAsync(object context, string title, string message, LoginDialogSettings settings = null);
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            return Task.FromResult(style == MessageDialogStyle.Affirmative ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
        }

        public Task<LoginDialogData> ShowLoginAsync(object context, string title, string message, LoginDialogSettings settings = null)
        {
            return new TaskCompletionSource<LoginDialogData>().Task;
        }
    }

    public static class DialogParticipation
    {
        public static readonly DependencyProperty RegisterProperty = DependencyProperty.RegisterAttached(
            "Register", typeof(object), typeof(DialogParticipation), new PropertyMetadata(null));

        public static void SetRegister(DependencyObject element, object context)
        {
            element.SetValue(RegisterProperty, context);
        }

        public static object GetRegister(DependencyObject element)
        {
            return element.GetValue(RegisterProperty);
        }
    }
}
