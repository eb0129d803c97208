/*
 * Presents a classification list as a picker. The constructor orders the classifications by their
 * sort field and selects the first. Every change of SelectedClassification rebuilds
 * SelectedSymbols with one SymbolViewModel per symbol and restarts image loading. Images are
 * fetched one symbol at a time by a background loop that a fresh CancellationTokenSource controls,
 * so switching classification cancels the previous loop before the next one starts.
 * SelectedSymbols must exist before Initialize runs, because the SelectedClassification setter
 * clears it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Templates;
using norlenex.Util;
using Norlenex.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace norlenex.Editor.ViewModels.Symbol
{
    public class SymbolsViewModel : ObservableObject
    {
        private SymbolClassificationList _classificationList;
        private SymbolClassification _selectedClassification;
        private CancellationTokenSource _getImagesCts;
        public ObservableCollection<SymbolClassification> Classifications { get; private set; }
        public ObservableCollection<SymbolViewModel> SelectedSymbols { get; private set; }

        public SymbolClassification SelectedClassification
        {
            get
            {
                return _selectedClassification;
            }
            set
            {
                if (_selectedClassification != value)
                {
                    _selectedClassification = value;
                    OnPropertyChanged(nameof(SelectedClassification));
                    // Cleared even when the new value is null, so selecting nothing leaves the
                    // list empty.
                    SelectedSymbols.Clear();
                    if(value is not null && value.symbolList is not null)
                    {
                        foreach (var symbol in value.symbolList)
                        {
                            SelectedSymbols.Add(new SymbolViewModel(symbol));
                        }
                    }
                    StartGetImages();
                }
            }
        }

        public SymbolsViewModel(SymbolClassificationList classificationList)
        {
            _classificationList = classificationList;
            Classifications = new ObservableCollection<SymbolClassification>();
            SelectedSymbols = new ObservableCollection<SymbolViewModel>();
            Initialize();
        }

        private void Initialize()
        {
            Classifications.Clear();
            // OrderBy is a stable sort, so classifications with equal sort values keep their input
            // order; for example, sort values 3, 1, 2 come out as 1, 2, 3.
            foreach (var item in _classificationList.Infos.ToList().OrderBy(i => i.Detail.sort).ToList())
            {
                Classifications.Add(item.Detail);
            }
            // With an empty list FirstOrDefault returns null, which equals the field's initial
            // value, so the setter does nothing and no image loop starts.
            SelectedClassification = Classifications.FirstOrDefault();
        }

        private void StartGetImages()
        {
            // Cancelling the old token stops the previous loop at its next
            // ThrowIfCancellationRequested or Delay; a GetImage call already in progress still
            // finishes.
            _getImagesCts?.Cancel();
            _getImagesCts?.Dispose();
            _getImagesCts = new CancellationTokenSource();
            // The returned task is not awaited, so the loop runs on its own and reports errors
            // only through its own catch blocks.
            GetImagesAsync(_getImagesCts.Token);
        }

        private async Task GetImagesAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A snapshot is taken because the setter may clear and refill SelectedSymbols
                // while this loop is suspended at an await.
                var symbols = SelectedSymbols.ToList();
                foreach (var symbol in symbols)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await symbol.GetImage()
                        .ConfigureAwait(false);
                    // 每个图片加载后短暂延迟，避免频繁文件IO
                    await Task.Delay(10, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // 正常取消，不记录日志
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
    }
}
