/*
 * Model that holds a role name, its account names and one account. Its auto-properties raise no
 * change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Norlenex.Util.Model;

public class FindRoles : ObservableObject {
    public string RoleName { get; set; }
    public ObservableCollection<string> AccountNames { get; set; }
    public string Account { get; set; }
}
