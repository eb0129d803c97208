// Stand-in for WPF's System.Windows.Application in the file-association tool (026), which runs
// under Mono, where there is no WPF. RegEditUtil only asks for the running application to shut it
// down; a console program never creates one, so Current stays null, as it does under WPF.
namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public void Shutdown()
        {
        }
    }
}
