// Stand-in for MahApps.Metro (MahApps.Metro.Controls.Dialogs) so the WPF app compiles where the real package can't be had; only the members the app uses.
// No dialog is drawn. ShowMessageAsync completes at once: Affirmative when the dialog has only the
// affirmative button (the one answer a user could give), otherwise Negative, so nothing the
// dialog guards is done. ShowLoginAsync never completes, as a login dialog nobody answers.
// DialogParticipation.Register records which view a context (view model) belongs to.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative = 0,
        AffirmativeAndNegative = 1,
        AffirmativeAndNegativeAndSingleAuxiliary = 2,
        AffirmativeAndNegativeAndDoubleAuxiliary = 3
    }

    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1,
        FirstAuxiliary,
        SecondAuxiliary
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
        public LoginDialogSettings()
        {
            AffirmativeButtonText = "Login";
        }

        public string UsernameWatermark { get; set; } = "Username...";

        public string PasswordWatermark { get; set; } = "Password...";

        public bool EnablePasswordPreview { get; set; }

        public Visibility RememberCheckBoxVisibility { get; set; } = Visibility.Collapsed;
    }

    public class LoginDialogData
    {
        public string Username { get; internal set; }

        public string Password { get; internal set; }

        public bool ShouldRemember { get; internal set; }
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
        private static readonly Dictionary<object, DependencyObject> ContextRegistrationIndex = new Dictionary<object, DependencyObject>();

        public static readonly DependencyProperty RegisterProperty = DependencyProperty.RegisterAttached(
            "Register", typeof(object), typeof(DialogParticipation), new PropertyMetadata(null, RegisterPropertyChangedCallback));

        public static void SetRegister(DependencyObject element, object context)
        {
            element.SetValue(RegisterProperty, context);
        }

        public static object GetRegister(DependencyObject element)
        {
            return element.GetValue(RegisterProperty);
        }

        public static bool IsRegistered(object context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return ContextRegistrationIndex.ContainsKey(context);
        }

        private static void RegisterPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                ContextRegistrationIndex.Remove(e.OldValue);
            }

            if (e.NewValue != null)
            {
                ContextRegistrationIndex[e.NewValue] = d;
            }
        }
    }
}
