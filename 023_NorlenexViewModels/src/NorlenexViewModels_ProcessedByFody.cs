/// <summary>
/// Internal constants holding the Fody and PropertyChanged weaver version strings.
/// </summary>
internal class NorlenexViewModels_ProcessedByFody {
    internal const string FodyVersion = "6.6.4.0";
    internal const string PropertyChanged = "4.1.0.0";
}
