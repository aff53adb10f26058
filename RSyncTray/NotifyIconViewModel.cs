using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace RSyncTray
{
    public class NotifyIconViewModel
    {
        public ICommand ShowWindowCommand
        {
            get
            {
                // The show command can run only while there is no main window. Running it does
                // nothing.
                return new DelegateCommand { CanExecuteFunc = () => Application.Current.MainWindow == null,
                                             CommandAction = () => {  return;  }
                    };
            }
        }

        public ICommand HideWindowCommand
        {
            get
            {
                // With no action set, executing this command throws when CommandAction is called,
                // but CanExecute still returns true.
                return new DelegateCommand();
            }
        }

        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() };
            }
        }
        public ICommand LoginUserCommand
        {
            get
            {
                // Only constructs a LoginForm. Whether it shows is up to its constructor.
                return new DelegateCommand { CommandAction = () => { new LoginForm();    } };
            }
        }

        public ICommand LogoutUserCommand
        {
            get
            {
                // Runs the tray menu's logout, which its Login/Logout item does while it reads
                // "Logout" (while it reads "Login", the same handler opens the login form).
                return new DelegateCommand { CanExecuteFunc = () => NotifyIcon.LoginLogoutMenuItem.Text != "Login",
                                             CommandAction = () => App.notifyIcon.LoginLogoutMenuItem_Click(null, System.EventArgs.Empty) };
            }
        }

        public ICommand PauseResumeCommand
        {
            get
            {
                // Clicks the progress window's Pause/Resume button, which pauses or resumes by its
                // current text.
                return new DelegateCommand { CanExecuteFunc = () => App.progressWindow != null,
                                             CommandAction = () => App.progressWindow.Pausebutton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)) };
            }
        }
    }
}
