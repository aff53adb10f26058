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
                return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() };
            }
        }

        public ICommand PauseResumeCommand
        {
            get
            {
                return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() };
            }
        }
    }
}
