/*
 * A border view model whose border info is a default-constructed BorderInfo and whose image step
 * does nothing.
 */
using Utils;
using System.Windows;
using System.Windows.Ink;
using Norlenex.Models.Labels;
using Norlenex.Cloud.Label;
using Norlenex.WebApi;
using Norlenex.ViewModels.AppSettings;
using Norlenex.Models.PersonalSettings;
using Norlenex.WebApi.Model;
using Norlenex.Models.Documents;
using Norlenex.ViewModels.Utils;
using Norlenex.ViewModels.Label_Edit_UI_Event;
using System.Windows.Shell;
using Norlenex.ViewModels.Labels;
using Norlenex.ViewModels.Labels.Actions;
using Norlenex.ViewModels.Navigates;
using Print;
using Norlenex.Models.Labels.Actions;
using Norlenex.ViewModels.Borders;
namespace Norlenex.ViewModels.Borders
{
    public class RemoveBorderViewModel : BorderViewModel
    {
        /// <summary>
        /// Each instance gets its own new BorderInfo passed to the base, so instances never share
        /// one.
        /// </summary>
        public RemoveBorderViewModel():base(new BorderInfo())
        {
        }
        /// <summary>
        /// Overridden with an empty body, so calling GetImage on this type builds no image and
        /// changes no state.
        /// </summary>
        public override void GetImage()
        {
        }
    }
}
