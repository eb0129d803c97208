/*
 * Backs an RFID template dialog whose only command closes the window passed as its parameter.
 */
using Avalonia.Controls.Primitives;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Templates;
using norlenex.Util;
using System.Runtime.CompilerServices;

namespace norlenex.Editor.ViewModels
{
    public class RFIDTemplateViewModel : ObservableObject
    {
        public RFIDTemplateViewModel()
        {

        }


        CommunityToolkit.Mvvm.Input.RelayCommand<Avalonia.Controls.Window>? _sureCommand;
        /// <summary>
        /// Built once on first read and cached; a null window parameter makes execution do nothing.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand<Avalonia.Controls.Window> SureCommand => _sureCommand
            ?? (_sureCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<Avalonia.Controls.Window>(window =>
            {
                window?.Close();
            }));

    }
}
