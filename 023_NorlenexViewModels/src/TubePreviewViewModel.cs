/*
 * Wraps a LabelViewModel for a tube preview view, notifying under both "LabelVM" and
 * "LabelViewModel" when a different instance is assigned.
 */
using System;
using Norlenex.Templates;
using Utils.MVVM;

namespace Norlenex.ViewModels
{
    public class TubePreviewViewModel : ObservableObject
    {
        public TubePreviewViewModel(LabelViewModel labelVM)
        {
            LabelVM = labelVM;
        }
        private LabelViewModel _labelVM;
        public LabelViewModel LabelVM
        {
            get
            {
                return _labelVM;
            }
            set
            {
                // Assigning the same or an equal view model raises no notifications.
                if (object.Equals(_labelVM, value))
                {
                    return;
                }

                _labelVM = value;
                OnPropertyChanged("LabelVM");

                OnPropertyChanged("LabelViewModel");
            }
        }
    }
}
