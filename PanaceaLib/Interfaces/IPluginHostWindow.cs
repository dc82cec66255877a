/*
 * Declares what pages, theme managers and plugins can ask of the main window. This covers its
 * keyboards and media player, running async work through DoWhileBusy, going to the login, register
 * and account pages, and downloads that report through a success or a failure callback. It also
 * covers help, tutorial and lock commands.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using PanaceaLib.Controls;
using PanaceaLib.Media;

namespace PanaceaLib.Interfaces
{
    /// <summary>
    ///     The main window, as pages, theme managers and plugins reach it through Host.Window.
    /// </summary>
    public interface IPluginHostWindow
    {
        FrameworkElement NormalKeyboard { get; }
        EasyDatePicker DateKeyboard { get; }
        RandomNumberKeyboard NumericKeyboard { get; }
        IMediaPlayerContainer MediaPlayer { get; }

        Task DoWhileBusy(Func<Task> action);
        /// <summary>
        /// Same as the overload above, but the returned task carries the work's result.
        /// </summary>
        Task<TResult> DoWhileBusy<TResult>(Func<Task<TResult>> action);

        void NavigateToLogin(Action callback = null, Action cancelCallback = null);
        void NavigateToRegister(Action callback = null, Action cancelCallback = null);
        void NavigateToUserAccountPage();
        void NotifyUnsupportedFeature();

        void RequestService(string text, Action success, Action denied);
        void DownloadData(string url, Action<byte[]> downloadedCallback, Action failedCallback);
        void DownloadFile(string url, Action<string> downloadedCallback, Action failedCallback);
        void StartTutorial();
        void RequestMagicPin();
        void ShowOnScreenKeyboard();
        void HideOnScreenKeyboard();

        void Help();
        event EventHandler<bool> HelpStatusChanged;
        void Lock();
    }
}
