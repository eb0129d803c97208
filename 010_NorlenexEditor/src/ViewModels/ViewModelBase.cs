/*
 * Empty base that gives view models the toolkit's property-change support.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace norlenex.Editor.ViewModels;

public class ViewModelBase : ObservableObject
{
    public ViewModelBase()
    {

    }

}
