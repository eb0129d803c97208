using Avalonia.Controls;

namespace norlenex.Editor;

/// <summary>
/// Panel par défaut de l'onglet Propriétés d'un onglet terminal :
/// propriétés du texte du terminal, puis largeur de l'écran
/// avec un champ et un curseur.
/// </summary>
public partial class TerminalPropertysView : UserControl
{
    public TerminalPropertysView()
    {
        // Field and slider both bind TerminalWidth two-way on the DataContext.
        InitializeComponent();
    }
}
