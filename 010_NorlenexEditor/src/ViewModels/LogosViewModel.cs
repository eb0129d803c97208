/*
 * Drives a logo picker: a list of root classifications, the children of the selected root, and the
 * logos that belong to the selected child. Passing a private logo list adds a "My" root with id -1
 * that lists the owner's own logos and starts a refresh of them. Choosing a root clears the view,
 * fills the child list and selects the first child, which rebuilds SelectedLogos from the public
 * list. Each rebuild cancels the previous image download run and starts a new one that fetches the
 * logos one by one. Changes to the private list are mirrored into SelectedLogos, and Add and
 * Delete go through that list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Util;
using Norlenex.WebApi.Model;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Collections.Generic;

namespace norlenex.Editor.ViewModels
{
    public class LogosViewModel : ObservableObject
    {
        private PrivateLogoList? _privateLogoList;
        private PublicLogoList _logoList;
        private LogoClassificationList _classificationList;
        private Classification? _selectedClassification;
        private Classification? _selectedChildClassification;
        private Task? _refreshTask;
        private CancellationTokenSource? _getImagesCts;

        /// <summary>
        /// Without a private list no "My" root is created, and both Add and Delete leave the
        /// private side alone.
        /// </summary>
        public LogosViewModel(PublicLogoList logoList, LogoClassificationList classificationList)
        {
            _logoList = logoList;
            _classificationList = classificationList;
            RootClassifications = new ObservableCollection<Classification>();
            ChildClassifications = new ObservableCollection<Classification>();
            SelectedLogos = new ObservableCollection<LogoViewModel>();
            Initialize();
        }

        public LogosViewModel(PublicLogoList logoList, PrivateLogoList privateLogoList, LogoClassificationList classificationList)
        {
            _logoList = logoList;
            _classificationList = classificationList;
            _privateLogoList = privateLogoList;
            RootClassifications = new ObservableCollection<Classification>();
            ChildClassifications = new ObservableCollection<Classification>();
            SelectedLogos = new ObservableCollection<LogoViewModel>();
            // Initialize selects the first root. With a private list that is the "My" entry, so
            // private logos are listed, and their refresh begins, during construction.
            Initialize();
            // The handler is attached only after Initialize, so the first filling of "My" comes
            // from the sort loop and not from events. Removing it before adding keeps it from
            // being attached twice.
            _privateLogoList.Infos.CollectionChanged -= Infos_CollectionChanged;
            _privateLogoList.Infos.CollectionChanged += Infos_CollectionChanged;
        }

        public ObservableCollection<Classification> RootClassifications { get; private set; }
        public ObservableCollection<Classification> ChildClassifications { get; private set; }
        public ObservableCollection<LogoViewModel> SelectedLogos { get; private set; }

        public Classification? SelectedClassification
        {
            get => _selectedClassification;
            set
            {
                if (_selectedClassification != value)
                {
                    _selectedClassification = value;
                    OnPropertyChanged(nameof(SelectedClassification));
                    // Both lists are cleared on every real change, so a root without children
                    // leaves an empty logo list.
                    SelectedLogos.Clear();
                    ChildClassifications.Clear();
                    if (value != null)
                    {
                        if (_selectedClassification!.classification_id == -1)
                        {
                            // A snapshot is sorted so the private collection itself keeps its own
                            // order.
                            var items = _privateLogoList!.Infos.ToList();
                            items.Sort(new DataInfoCompare());
                            foreach (var logo in items)
                            {
                                SelectedLogos.Add(new LogoViewModel(_privateLogoList.Owner, logo.Detail)
                                {
                                    IsPrivate = true
                                });
                            }
                            StartGetImages();
                            // 异步刷新我的 Logo 内容
                            StartRefreshMyLogo();
                            // Returning here keeps the "My" root from ever having child
                            // classifications.
                            return;
                        }
                        if (value.children != null)
                        {
                            foreach (var child in value.children)
                            {
                                ChildClassifications.Add(child);
                            }
                            // Selecting the first child is what actually fills SelectedLogos for
                            // an ordinary root.
                            SelectedChildClassification = ChildClassifications.FirstOrDefault();
                        }
                    }
                }
            }
        }

        public Classification? SelectedChildClassification
        {
            get => _selectedChildClassification;
            set
            {
                if (_selectedChildClassification != value)
                {
                    _selectedChildClassification = value;
                    SelectedLogos.Clear();
                    List<DataInfo<Logo>> logos = new List<DataInfo<Logo>>();
                    OnPropertyChanged(nameof(SelectedChildClassification));
                    if (value != null)
                    {
                        // A logo's classification_id is a string. It matches when it equals the
                        // child id or contains its text as a whole number, so child 12 matches
                        // "12" but not "112" or "123".
                        var items = _logoList.Infos.Where(t => t.Detail.classification_id == value.classification_id.ToString()
                        || ContainsWholeId(t.Detail.classification_id, value.classification_id.ToString()));
                        logos.AddRange(items);
                        // Matches are sorted with DataInfoCompare before view models are created,
                        // so the display order does not depend on the public list's stored order.
                        logos.Sort(new DataInfoCompare());
                        foreach (var logo in logos)
                        {
                            var v = new LogoViewModel(_logoList.Owner, logo.Detail);
                            // A public logo counts as private only when its classification text is
                            // exactly "-1".
                            v.IsPrivate = logo.Detail.classification_id == "-1";
                            SelectedLogos.Add(v);
                        }
                        StartGetImages();
                    }
                }
            }
        }

        /// <summary>
        /// Looks for the id at each place it occurs and accepts the first one with no digit on
        /// either side. For example, with ids "112,12" and id "12", the match at 1 is rejected
        /// because '1' comes before it, and the match at 4 is accepted because ',' is before it and
        /// the string ends after it.
        /// </summary>
        private static bool ContainsWholeId(string ids, string id)
        {
            int start = ids.IndexOf(id, StringComparison.Ordinal);
            while (start >= 0)
            {
                int end = start + id.Length;
                bool leftOk = start == 0 || !char.IsDigit(ids[start - 1]);
                bool rightOk = end == ids.Length || !char.IsDigit(ids[end]);
                if (leftOk && rightOk)
                {
                    return true;
                }
                // The search restarts one character past the last hit, so overlapping occurrences
                // are also checked.
                start = ids.IndexOf(id, start + 1, StringComparison.Ordinal);
            }
            return false;
        }

        private void Initialize()
        {
            var time = DateTime.Now;
            RootClassifications.Clear();
            if (_privateLogoList != null)
            {
                // The "My" pseudo-root has an empty child list and is placed first, ahead of the
                // server roots.
                RootClassifications.Add(new Classification()
                {
                    classification_id = -1,
                    classification_name = ResourceUtil.GetString("LogoClassification.My"),
                    children = new List<Classification>()
                });
            }
            var roots = _classificationList.Infos.ToList();
            foreach (var item in roots)
            {
                RootClassifications.Add(item.Detail);
            }
            SelectedClassification = RootClassifications.FirstOrDefault();
            var t1 = DateTime.Now - time;
        }

        /// <summary>
        /// At most one private refresh runs at a time, and a request made while one is running is
        /// dropped.
        /// </summary>
        private void StartRefreshMyLogo()
        {
            if (_refreshTask != null && !_refreshTask.IsCompleted)
            {
                return;
            }
            _refreshTask = RefreshMyLogoAsync();
        }

        /// <summary>
        /// Refresh errors are logged instead of thrown because nothing awaits the stored task.
        /// </summary>
        private async Task RefreshMyLogoAsync()
        {
            try
            {
                if (_privateLogoList != null)
                {
                    await _privateLogoList.RefreshAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Mirrors the private list into SelectedLogos, matching view models to entries by
        /// comparing GetGuid with logo_id.
        /// </summary>
        private void Infos_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Removals are applied whatever root is selected. Additions are applied only while
                // "My" is shown.
                if (e.OldItems != null)
                {
                    foreach (DataInfo<Logo> item in e.OldItems)
                    {
                        // The search runs over a copy, so SelectedLogos can be changed safely
                        // inside the loop.
                        var image = SelectedLogos.ToList().FirstOrDefault(v => v.Info.GetGuid() == item.Detail.logo_id);
                        if (image != null)
                        {
                            SelectedLogos.Remove(image);
                        }
                    }
                }
                if (e.NewItems != null && SelectedClassification!.classification_id == -1)
                {
                    List<LogoViewModel> addItems = new List<LogoViewModel>();
                    foreach (DataInfo<Logo> item in e.NewItems)
                    {
                        var image = SelectedLogos.ToList().FirstOrDefault(v => v.Info.GetGuid() == item.Detail.logo_id);
                        // An entry that is already shown is skipped, so repeated notifications do
                        // not create duplicates.
                        if (image == null)
                        {
                            addItems.Add(new LogoViewModel(_privateLogoList!.Owner, item.Detail)
                            {
                                IsPrivate = true,
                                Index = item.Index
                            });
                        }
                    }
                    foreach (var item in addItems)
                    {
                        // The list's own index is used when it fits. With three logos shown, index
                        // 3 appends and index 5 inserts at the front.
                        if (item.Index <=SelectedLogos.Count)
                        {
                            SelectedLogos.Insert(item.Index, item);
                        }
                        else
                        {
                            SelectedLogos.Insert(0, item);
                        }
                    }
                    StartGetImages();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// The previous run is cancelled before its source is disposed, and the new task is not
        /// awaited, so this returns at the download's first await.
        /// </summary>
        private void StartGetImages()
        {
            _getImagesCts?.Cancel();
            _getImagesCts?.Dispose();
            _getImagesCts = new CancellationTokenSource();
            GetImagesAsync(_getImagesCts.Token);
        }

        /// <summary>
        /// The logo list is copied when the run starts, so later changes to SelectedLogos are not
        /// seen by a run already in progress.
        /// </summary>
        private async Task GetImagesAsync(CancellationToken cancellationToken)
        {
            try
            {
                var logos = SelectedLogos.ToList();
                foreach (var logo in logos)
                {
                    // Cancellation is checked only between logos. A download already running is
                    // not interrupted because its token is not passed to GetImage.
                    cancellationToken.ThrowIfCancellationRequested();
                    await logo.GetImage().ConfigureAwait(false);
                    // A 10 ms pause between downloads; cancelling during the pause ends the run
                    // through OperationCanceledException.
                    await Task.Delay(10, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // 忽略取消异常
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// The view model is removed first. For a private logo, the removal from the private list
        /// then raises CollectionChanged, whose lookup no longer finds it.
        /// </summary>
        public void Delete(LogoViewModel logo)
        {
            SelectedLogos.Remove(logo);
            if (logo.IsPrivate && _privateLogoList != null)
            {
                var logoInfo = _privateLogoList.TryGetInfo(logo.Info);
                if (logoInfo != null)
                {
                    _privateLogoList.Remove(logoInfo);
                }
            }
        }

        /// <summary>
        /// Work runs on a background task and returns at once. The new logo shows up only through
        /// CollectionChanged, and only while "My" is selected.
        /// </summary>
        public void Add(string filePath) 
        {
            if (_privateLogoList != null)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        System.IO.FileInfo info = new System.IO.FileInfo(filePath);
                        Logo logo = new Logo
                        {
                            logo_image = filePath,
                            logo_name = info.Name.Substring(0, info.Name.Length - info.Extension.Length)
                        };
                        _privateLogoList.Add(logo);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                });
            }
        }
    }
}
