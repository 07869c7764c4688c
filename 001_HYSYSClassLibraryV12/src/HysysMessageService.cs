/*
 * Shows each handled message in a modal OK message box with the information icon, titled with the
 * localized product name.
 */
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.Utility;
using System.Windows;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysMessageSerivce : VALVARIADefalultMessageService
    {
        public override void HandleMessage(string message)
        {
            MessageBox.Show(message, VALVARIAShellResource.Shell_ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
