/*
 * Contract for tab view models: any object as title, selection flag, read-only changed flag.
 */
namespace norlenex.Editor.ViewModels {
    public interface ITabItemViewModel {
        object Title { get; set; }
        bool IsSelected { get; set; }
        bool IsChanged { get; }
    }
}
