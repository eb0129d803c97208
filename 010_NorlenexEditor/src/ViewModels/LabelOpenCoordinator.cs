using System.Collections.Generic;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// Keeps one open of the same label (key) running at a time: TryBegin refuses a key that is
    /// already being opened until End releases it.
    /// </summary>
    public class LabelOpenCoordinator
    {
        private readonly HashSet<string> _opening = new HashSet<string>();

        public bool TryBegin(string key)
        {
            lock (_opening)
            {
                return _opening.Add(key);
            }
        }

        public void End(string key)
        {
            lock (_opening)
            {
                _opening.Remove(key);
            }
        }
    }
}
