/*
 * Lists the industries available for the app's current language and tracks which one the user
 * picks. It submits the choice through UserApi.UpdateUserIndustry. The constructor loads the list
 * from IndustryManager and preselects the user's stored industry id, falling back to the first
 * entry. Selection and IsModifying changes both refresh CanModify, which is published as a
 * property change and through CanBeModified. StarIndustryChange runs the update on an
 * ApiAsyncInvoker. IsModifying is true from when the invoker runs the call until the timeout or
 * completion handler has reported. The setter signals ModifyStart and ModifyEnd with
 * PersonalActions.IndustryChange.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Editor.ViewModels.Navigates;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace norlenex.Editor.ViewModels.Users
{
    /// <summary>
    /// 表示行业变更功能的视图模型类，用于处理行业信息的获取、显示和修改操作
    /// </summary>
    public class IndustryChangeViewModel : ObservableObject, IPersonalModify
    {
        // 选中行业
        private UserAdditionIndustryDataItem _selectedItem;

        // 行业集合
        private ObservableCollection<UserAdditionIndustryDataItem> _items;

        // 行业修改标志
        private bool _isModifying;

        /// <summary>
        /// 构造函数
        /// </summary>
        public IndustryChangeViewModel()
        {
            // The collection is created before loading, so Items is never null even when no
            // industries are returned.
            Items = new ObservableCollection<UserAdditionIndustryDataItem>();

            // The list depends on the language in the app settings at construction time. Changing
            // the language later does not reload it.
            List<UserAdditionIndustryDataItem> industrys = IndustryManager.GetIndustrys(AppViewModel.Instance.Settings.Language);
            // A null result leaves Items empty, and the selection below stays null.
            if (industrys != null)
            {
                industrys.ForEach(x =>
                {
                    Items.Add(x);
                });
            }

            string id = User.IndustryId;
            // Matches the user's stored industry id against each item's id.
            SelectedItem = Items.FirstOrDefault(x => { return id == x.id; });

            if (SelectedItem == null)
            {
                // With no match the first industry is chosen. An empty list leaves SelectedItem
                // null, which makes CanModify false.
                SelectedItem = Items.FirstOrDefault();
            }
        }

        /// <summary>
        /// 用户视图模型
        /// </summary>
        public UserViewModel User
        {
            get
            {
                return AppViewModel.Instance.User;
            }
        }

        /// <summary>
        /// 选中行业
        /// </summary>
        public UserAdditionIndustryDataItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // Reassigning the same item raises no notification and does not recompute
                // CanModify.
                if (_selectedItem == value)
                {
                    return;
                }

                _selectedItem = value;
                OnPropertyChanged("SelectedItem");

                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// 行业集合
        /// </summary>
        public ObservableCollection<UserAdditionIndustryDataItem> Items
        {
            get
            {
                return _items;
            }

            set
            {
                if (_items == value)
                {
                    return;
                }

                _items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// 正在修改标志
        /// </summary>
        public bool IsModifying
        {
            get
            {
                return _isModifying;
            }

            set
            {
                // No equality check: every assignment raises ModifyStart or ModifyEnd, even if the
                // value did not change.
                _isModifying = value;
                OnPropertyChanged("IsModifying");

                // Subscriber exceptions are logged so that CanModify is still refreshed
                // afterwards.
                try
                {
                    if (_isModifying)
                    {
                        ModifyStart?.Invoke(this, PersonalActions.IndustryChange);
                    }
                    else
                    {
                        ModifyEnd?.Invoke(this, PersonalActions.IndustryChange);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// 修改是否可以开始
        /// </summary>
        public bool CanModify
        {
            get
            {
                // Each rule returns false immediately, so a request in flight blocks a change
                // regardless of the selection.
                if (IsModifying)
                {
                    return false;
                }

                if (SelectedItem == null)
                {
                    return false;
                }

                // An item whose id is blank cannot be submitted.
                if (string.IsNullOrWhiteSpace(SelectedItem.id))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// 是否允许修改事件
        /// </summary>
        public event Action<object, bool> CanBeModified;

        /// <summary>
        /// 行业修改出错事件
        /// </summary>
        public event Action<object, ErrorCode> ModifyError;

        /// <summary>
        /// 行业修改成功事件
        /// </summary>
        public event EventHandler ModifySuccess;

        /// <summary>
        /// 行业修改开始事件
        /// </summary>
        public event Action<object, PersonalActions> ModifyStart;

        /// <summary>
        /// 行业修改结束事件
        /// </summary>
        public event Action<object, PersonalActions> ModifyEnd;

        /// <summary>
        /// 更新可修改状态
        /// </summary>
        private void NotifyCanModifyProperty()
        {
            OnPropertyChanged("CanModify");

            try
            {
                if (CanBeModified != null)
                {
                    // CanModify is recomputed for the call, so listeners get its current value.
                    CanBeModified(this, CanModify);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 开始行业修改
        /// </summary>
        public void StarIndustryChange()
        {
            // Nothing is sent when the user is not logged in.
            if (!User.IsLogined)
            {
                return;
            }

            ApiAsyncInvoker<Response> invoker = new ApiAsyncInvoker<Response>(
                () =>
                {
                    // IsModifying becomes true only when the invoker runs this delegate.
                    // SelectedItem is read at that moment, not when this method is called.
                    IsModifying = true;
                    return UserApi.UpdateUserIndustry(SelectedItem.id);
                }, 30 * 1000);
            // Reached when the invoker's 30 * 1000 limit expires and reports
            // ErrorCode.Unknown_TimeOut.
            invoker.ActionTimeOut += delegate (object s, EventArgs e)
            {
                try
                {
                    ModifyError?.Invoke(this, ErrorCode.Unknown_TimeOut);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                // Its own try block makes sure a throwing ModifyError subscriber cannot leave
                // IsModifying stuck at true.
                try
                {
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };

            invoker.ActionCompleted += delegate (object s, Response resp)
            {
                try
                {
                    if (resp.IsSuccess)
                    {
                        ModifySuccess?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        // The server's numeric code is cast directly to ErrorCode.
                        ModifyError?.Invoke(this, (ErrorCode)(resp.Code));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                try
                {
                    // Reset after the result event, so ModifyEnd comes after ModifySuccess or
                    // ModifyError.
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            invoker.Start();
        }
    }
}
