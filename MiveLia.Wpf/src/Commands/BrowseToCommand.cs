/*
 * Command that opens a URL, given as a string or Uri, through SystemBrowserHelper; CanExecute
 * always returns true.
 */
using System.Windows.Input;
using MiveLia.Wpf.Utils;


namespace MiveLia.Wpf.Commands;

public class BrowseToCommand : ICommand
{
    public bool CanExecute(object parameter)
    {
        return true;
    }

    public void Execute(object parameter)
    {
        try
        {

            // A Uri is passed on as its absolute form; any other parameter, including null, does
            // nothing.
            switch (parameter)
            {
                case string url:
                    SystemBrowserHelper.OpenBrowser(url);
                    break;
                case Uri url:
                    SystemBrowserHelper.OpenBrowser(url.AbsoluteUri);
                    break;
            }
        }
        catch (Exception e)
        {
        }
    }

    public event EventHandler CanExecuteChanged;
}
