/*
 * Runs a WeChat QR login inside an embedded web view and turns the resulting authorization
 * callback into either a signed-in user or an account-binding dialog. On load, the login URL is
 * fetched off the UI thread. Navigation happens only once both the URL and the web view adapter
 * exist, after a one-time first-paint fix. Callbacks are caught by the navigation-start,
 * new-window and navigation-completed handlers, and by a polling monitor that reads the page's
 * location and text. All of these funnel into BeginFetchUserInfoAfterAuth, which is guarded by
 * _userInfoRequested; its result goes to HandleUserInfoResponse, which logs in, opens binding, or
 * shows an error and restarts monitoring.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Users;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using UserInfo = Norlenex.WebApi.Model.UserInfo;

namespace norlenex.Editor;

public partial class WeChatLoginView : CustomUserControl {
	/// <summary>
	/// Set once a user-info fetch has been claimed, which makes later callback detections return
	/// early and ends the monitor loop. It is reset to false whenever a fetch gives up or a
	/// response leaves the login still open.
	/// </summary>
	private bool _userInfoRequested;
	/// <summary>
	/// Dialog hosting this view when opened through ShowDialog. While it is set, CloseHostDialog
	/// closes it instead of OwnerWindow, and ShowErrorAsync uses it as the message box owner.
	/// </summary>
	private CustomMessageBox _hostDialog;
	/// <summary>
	/// Cancels the running scan monitor. StartScanMonitor replaces it on each start and StopMonitor
	/// nulls it.
	/// </summary>
	private CancellationTokenSource _monitorCts;
	/// <summary>
	/// Login URL waiting for navigation. It can arrive before or after the adapter, so it is held
	/// until both are present.
	/// </summary>
	private Uri _pendingLoginUri;
	private bool _adapterReady;
	private bool _firstPaintFixed;

	/// <summary>
	/// loginType goes to the view model; Loaded and Unloaded are hooked here so each load of the
	/// control starts a fresh session.
	/// </summary>
	public WeChatLoginView(LoginThirdActionType loginType = LoginThirdActionType.Login) {
		InitializeComponent();
		ViewModel = new WeChatLoginViewModel(loginType);
		Loaded += WeChatLoginView_Loaded;
		Unloaded += WeChatLoginView_Unloaded;
	}

	public WeChatLoginViewModel ViewModel { get; private set; }

	/// <summary>
	/// Stops polling and unhooks the web view so a detached control no longer reacts to its events.
	/// </summary>
	private void WeChatLoginView_Unloaded(object sender, RoutedEventArgs e) {
		StopMonitor();
		ViewModel.IsModifying = false;
		if (WeChatWebView != null) {
			WeChatWebView.AdapterCreated -= WeChatWebView_AdapterCreated;
			WeChatWebView.NavigationCompleted -= WeChatWebView_NavigationCompleted;
			WeChatWebView.NavigationStarted -= WeChatWebView_NavigationStarted;
			WeChatWebView.NewWindowRequested -= WeChatWebView_NewWindowRequested;
		}
	}

	/// <summary>
	/// Flags are reset because the same control can be loaded again after being unloaded; each -=
	/// before += keeps reloads from stacking duplicate handlers.
	/// </summary>
	private void WeChatLoginView_Loaded(object sender, RoutedEventArgs e) {
		_userInfoRequested = false;
		_adapterReady = false;
		_firstPaintFixed = false;
		_pendingLoginUri = null;
		WeChatWebView.AdapterCreated -= WeChatWebView_AdapterCreated;
		WeChatWebView.AdapterCreated += WeChatWebView_AdapterCreated;
		WeChatWebView.NavigationCompleted -= WeChatWebView_NavigationCompleted;
		WeChatWebView.NavigationCompleted += WeChatWebView_NavigationCompleted;
		WeChatWebView.NavigationStarted -= WeChatWebView_NavigationStarted;
		WeChatWebView.NavigationStarted += WeChatWebView_NavigationStarted;
		WeChatWebView.NewWindowRequested -= WeChatWebView_NewWindowRequested;
		WeChatWebView.NewWindowRequested += WeChatWebView_NewWindowRequested;
		// GetLoginUrl is called synchronously, so it runs on a worker thread and its result is
		// handled back on the UI thread.
		Task.Run(() => {
			var response = ViewModel.GetLoginUrl();
			UIAction.Run(() => {
				if (!response.IsSuccess || string.IsNullOrWhiteSpace(response.Data)) {
					ShowErrorAndClose(response.Code);
					return;
				}
				try {
					_pendingLoginUri = new Uri(response.Data);
					// Whichever of URL arrival and AdapterCreated happens second drives
					// navigation: if the fix already ran, navigate now; if only the adapter is
					// ready, schedule the fix; otherwise AdapterCreated later picks up
					// _pendingLoginUri.
					if (_firstPaintFixed) {
						TryNavigateToLoginUrl();
					} else if (_adapterReady) {
						ScheduleFirstPaintFixAndNavigate();
					}
					ViewModel.IsModifying = true;
					StartScanMonitor();
				} catch (Exception ex) {
					Log.Error($"WeChat WebView navigate error:{ex}");
					ShowErrorAndClose(-200000);
				}
			});
		});
	}

	/// <summary>
	/// Adapter readiness alone does not navigate; TryNavigateToLoginUrl still returns early until
	/// _pendingLoginUri is set.
	/// </summary>
	private void WeChatWebView_AdapterCreated(object sender, WebViewAdapterEventArgs e) {
		_adapterReady = true;
		ScheduleFirstPaintFixAndNavigate();
	}

	/// <summary>
	/// Posted at Loaded priority so layout can run first. If either dimension is under 2 px (for
	/// example 0x0 on first post), it waits for a SizeChanged to a usable size such as 500x560,
	/// unhooks, and only then applies the fix.
	/// </summary>
	private void ScheduleFirstPaintFixAndNavigate() {
		Dispatcher.UIThread.Post(() => {
			try {
				if (WeChatWebView.Bounds.Width < 2 || WeChatWebView.Bounds.Height < 2) {
					void OnSizeChanged(object s, SizeChangedEventArgs args) {
						if (args.NewSize.Width < 2 || args.NewSize.Height < 2) {
							return;
						}
						WeChatWebView.SizeChanged -= OnSizeChanged;
						ApplyFirstPaintFixAndNavigate();
					}
					// The local function only references instance members, so repeated scheduling
					// yields equal delegates and this -= keeps handlers from stacking.
					WeChatWebView.SizeChanged -= OnSizeChanged;
					WeChatWebView.SizeChanged += OnSizeChanged;
					WeChatWebView.InvalidateMeasure();
					WeChatWebView.InvalidateArrange();
					return;
				}
				ApplyFirstPaintFixAndNavigate();
			} catch (Exception ex) {
				Log.Error($"WeChat WebView first-paint schedule error:{ex}");
			}
		}, DispatcherPriority.Loaded);
	}

	/// <summary>
	/// The hide/invalidate/show toggle forces the native view to re-lay out once per load, guarded
	/// by _firstPaintFixed, while navigation is still attempted on every call.
	/// </summary>
	private void ApplyFirstPaintFixAndNavigate() {
		try {
			if (!_firstPaintFixed) {
				_firstPaintFixed = true;
				WeChatWebView.IsVisible = false;
				WeChatWebView.InvalidateMeasure();
				WeChatWebView.InvalidateArrange();
				WeChatWebView.IsVisible = true;
			}
			TryNavigateToLoginUrl();
		} catch (Exception ex) {
			Log.Error($"WeChat WebView first-paint fix error:{ex}");
		}
	}

	/// <summary>
	/// Requires both the URL and the adapter; the overlay is hidden once navigation has been
	/// issued.
	/// </summary>
	private void TryNavigateToLoginUrl() {
		if (_pendingLoginUri == null) {
			return;
		}
		if (!_adapterReady) {
			return;
		}
		WeChatWebView.Navigate(_pendingLoginUri);
		if (LoadingOverlay != null) {
			LoadingOverlay.IsVisible = false;
		}
	}

	/// <summary>
	/// The callback page load is cancelled because the app completes authorization itself through
	/// the API host.
	/// </summary>
	private void WeChatWebView_NavigationStarted(
		object sender,
		WebViewNavigationStartingEventArgs e) {
		if (!IsWeChatAuthCallback(e.Request)) {
			return;
		}
		e.Cancel = true;
		ShowAuthLoadingOverlay();
		BeginFetchUserInfoAfterAuth(e.Request);
	}

	/// <summary>
	/// Every popup request is swallowed; only callback URLs start the user-info fetch.
	/// </summary>
	private void WeChatWebView_NewWindowRequested(
		object sender,
		WebViewNewWindowRequestedEventArgs e) {
		e.Handled = true;
		if (IsWeChatAuthCallback(e.Request)) {
			ShowAuthLoadingOverlay();
			BeginFetchUserInfoAfterAuth(e.Request);
		}
	}

	private void WeChatWebView_NavigationCompleted(
		object sender,
		WebViewNavigationCompletedEventArgs e) {
		// Falls back to the current Source when the completion event carries no request.
		var uri = e.Request ?? WeChatWebView?.Source;
		if (IsWeChatAuthCallback(uri)) {
			ShowAuthLoadingOverlay();
			TryNavigateAwayFromCallbackPage();
			BeginFetchUserInfoAfterAuth(uri);
			return;
		}
		// Non-callback pages are scaled immediately and again 600 ms later on the UI thread, to
		// catch content that lays out late; the first call's task is not awaited and logs its own
		// errors.
		FitQrPageToViewportAsync();
		Task.Run(async () => {
			try {
				await Task.Delay(600);
				await Dispatcher.UIThread.InvokeAsync(FitQrPageToViewportAsync);
			} catch (Exception ex) {
				Log.Error($"WeChat delayed fit QR page error:{ex}");
			}
		});
	}

	private void TryNavigateAwayFromCallbackPage() {
		try {
			if (WeChatWebView == null) {
				return;
			}
			// Leaves the callback page so it is not shown or re-evaluated while user info is
			// fetched.
			WeChatWebView.Navigate(new Uri("about:blank"));
		} catch (Exception ex) {
			Log.Error($"WeChat navigate away callback error:{ex}");
		}
	}

	/// <summary>
	/// The script adds its style element only once (checked by id), then scales the body to fit: a
	/// 480x540 viewport with 600x600 content gives min(0.8, 0.9, 1) = 0.8, so scale(0.8); content
	/// that already fits yields 1 and clears the transform. The returned status string is not used.
	/// </summary>
	private async Task FitQrPageToViewportAsync() {
		try {
			if (WeChatWebView == null) {
				return;
			}
			const string script = @"(function () {
  try {
    var styleId = '__norlenex_wx_fit';
    if (!document.getElementById(styleId)) {
      var s = document.createElement('style');
      s.id = styleId;
      s.textContent = 'html,body{margin:0!important;padding:0!important;overflow:hidden!important;height:100%!important;width:100%!important;}';
      (document.head || document.documentElement).appendChild(s);
    }
    var root = document.documentElement;
    var body = document.body;
    if (!root || !body) return 'no-body';
    var vw = window.innerWidth || document.documentElement.clientWidth || 0;
    var vh = window.innerHeight || document.documentElement.clientHeight || 0;
    if (vw < 2 || vh < 2) return 'bad-viewport';
    var sw = Math.max(body.scrollWidth || 0, root.scrollWidth || 0, body.offsetWidth || 0);
    var sh = Math.max(body.scrollHeight || 0, root.scrollHeight || 0, body.offsetHeight || 0);
    if (sw < 2 || sh < 2) return 'bad-content';
    var scale = Math.min(vw / sw, vh / sh, 1);
    body.style.transformOrigin = 'top left';
    body.style.transform = scale < 0.999 ? ('scale(' + scale + ')') : '';
    return String(scale);
  } catch (e) {
    return 'err:' + (e && e.message ? e.message : e);
  }
})()";
			await WeChatWebView.InvokeScript(script);
		} catch (Exception ex) {
			Log.Error($"WeChat fit QR page error:{ex}");
		}
	}

	/// <summary>
	/// The web view is hidden by default so the callback or blank page is not visible behind the
	/// overlay.
	/// </summary>
	private void ShowAuthLoadingOverlay(bool hideWebView = true) {
		try {
			if (WeChatWebView != null && hideWebView) {
				WeChatWebView.IsVisible = false;
			}
			if (LoadingOverlay != null) {
				LoadingOverlay.IsVisible = true;
				LoadingOverlay.IsHitTestVisible = true;
			}
			if (LoadingText != null) {
				var t = ResourceUtil.GetString("WeChatLoginView.Authorizing");
				// Treats an empty lookup, or the key echoed back unchanged, as a missing resource
				// and uses the built-in text.
				if (string.IsNullOrWhiteSpace(t) || t == "WeChatLoginView.Authorizing") {
					t = "正在登录，请稍候...";
				}
				LoadingText.Text = t;
			}
		} catch (Exception ex) {
			Log.Error($"WeChat show loading overlay error:{ex}");
		}
	}

	/// <summary>
	/// Claims the flag and stops the monitor so only one path fetches. It replays the callback to
	/// the API host, then polls user info. If no terminal response arrives, or anything throws, it
	/// releases the flag and restarts the monitor in forced-wait mode while still loaded.
	/// </summary>
	private void BeginFetchUserInfoAfterAuth(Uri callbackUrl) {
		if (_userInfoRequested) {
			return;
		}
		_userInfoRequested = true;
		StopMonitor();
		Task.Run(async () => {
			try {
				if (callbackUrl != null) {
					// The replay result is ignored; polling proceeds whether or not any callback
					// URL answered.
					TryDeliverAuthCallback(callbackUrl);
				}
				// Up to 40 polls 400 ms apart, about 16 seconds of waiting plus the time of each
				// request.
				for (var i = 0; i < 40; i++) {
					Response<UserInfo> response = null;
					try {
						response = UserApi.GetWeChatUserInfo(ViewModel.State, 4);
					} catch (Exception ex) {
						Log.Error($"WeChat getUserInfo poll error:{ex}");
					}
					if (response != null && IsTerminalWeChatUserInfo(response)) {
						UIAction.Run(() => HandleUserInfoResponse(response));
						return;
					}
					await Task.Delay(400);
				}
				UIAction.Run(() => {
					_userInfoRequested = false;
					if (!IsLoaded) {
						return;
					}
					StartScanMonitor(forceWaitAuth: true);
				});
			} catch (Exception ex) {
				Log.Error($"WeChat callback/userInfo error:{ex}");
				UIAction.Run(() => {
					_userInfoRequested = false;
					if (!IsLoaded) {
						return;
					}
					StartScanMonitor(forceWaitAuth: true);
				});
			}
		});
	}

	/// <summary>
	/// Tries each candidate in order. A null body (timeout or HTTP failure), or a body containing
	/// 504, Gateway Time-out or 502 Bad Gateway anywhere, moves on to the next. It returns true at
	/// the first other body and false when none succeed.
	/// </summary>
	private static bool TryDeliverAuthCallback(Uri callbackUrl) {
		foreach (var url in EnumerateCallbackUrls(callbackUrl)) {
			try {
				var text = HttpGetWithTimeout(url, seconds: 4);
				if (text == null) {
					Log.Error($"WeChat callback timeout: {url}");
					continue;
				}
				if (text.IndexOf("504", StringComparison.OrdinalIgnoreCase) >= 0
					|| text.IndexOf("Gateway Time-out", StringComparison.OrdinalIgnoreCase) >= 0
					|| text.IndexOf("502 Bad Gateway", StringComparison.OrdinalIgnoreCase) >= 0) {
					Log.Error($"WeChat callback gateway error: {url}");
					continue;
				}
				return true;
			} catch (Exception ex) {
				Log.Error($"WeChat callback fetch error ({url}):{ex}");
			}
		}
		return false;
	}

	/// <summary>
	/// Yields at most one URL, the rewritten one, and nothing when the rewrite returns null.
	/// </summary>
	private static IEnumerable<string> EnumerateCallbackUrls(Uri callbackUrl) {
		var rewritten = RewriteCallbackToApiHost(callbackUrl);
		if (rewritten != null) {
			yield return rewritten;
		}
	}

	/// <summary>
	/// Keeps the callback's path and query but takes scheme, host and port from WeChatApiUrl, or
	/// ServerUrl when that is null. A base on port 8443 gives its scheme and host, port 8443, and
	/// the callback's path and query. It returns null when no base is configured or it does not
	/// parse.
	/// </summary>
	private static string RewriteCallbackToApiHost(Uri callbackUrl) {
		try {
			var baseUrl =
				WebConfig.WeChatApiUrl
				?? WebConfig.ServerUrl;
			if (string.IsNullOrWhiteSpace(baseUrl)) {
				return null;
			}
			if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var apiUri)) {
				return null;
			}
			var path = callbackUrl.AbsolutePath;
			// An empty or root path is replaced with the login path so the request still reaches
			// the callback handler.
			if (string.IsNullOrWhiteSpace(path) || path == "/") {
				path = "/wxpc/login";
			}
			// Any path on the base URL is dropped. The query's leading '?' is trimmed because
			// UriBuilder adds its own.
			var builder = new UriBuilder(apiUri.Scheme, apiUri.Host) {
				Path = path,
				Query = callbackUrl.Query.TrimStart('?')
			};
			if (!apiUri.IsDefaultPort) {
				builder.Port = apiUri.Port;
			}
			return builder.Uri.ToString();
		} catch (Exception ex) {
			Log.Error($"WeChat rewrite callback host error:{ex}");
			return null;
		}
	}

	/// <summary>
	/// Blocks the calling thread, so it is only used from worker tasks. One token bounds both the
	/// send and the body read, so seconds limits the whole exchange. Cancellation and
	/// HttpRequestException give null, other exceptions reach the caller, and non-success statuses
	/// still return their body.
	/// </summary>
	private static string HttpGetWithTimeout(string url, int seconds) {
		try {
			using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
			var response = Norlenex.WebApi.SimpleHttp.MyWebClient.SharedClient.GetAsync(url, cts.Token).GetAwaiter().GetResult();
			return response.Content.ReadAsStringAsync(cts.Token).GetAwaiter().GetResult();
		} catch (OperationCanceledException) {
			return null;
		} catch (HttpRequestException) {
			return null;
		}
	}

	/// <summary>
	/// Cancels any previous monitor and starts a new one after 400 ms (forced) or 800 ms.
	/// forceWaitAuth starts both flags true so user info is polled on the first pass. Each pass
	/// checks location.href for a callback, then reads the page text to advance the scanned and
	/// confirmed flags.
	/// </summary>
	private void StartScanMonitor(bool forceWaitAuth = false) {
		StopMonitor();
		_monitorCts = new CancellationTokenSource();
		var token = _monitorCts.Token;
		Task.Run(async () => {
			try {
				await Task.Delay(forceWaitAuth ? 400 : 800, token);
			} catch (OperationCanceledException) {
				return;
			}
			var scanned = forceWaitAuth;
			var confirmedOnPhone = forceWaitAuth;
			while (!token.IsCancellationRequested && !_userInfoRequested) {
				try {
					// InvokeScript must run on the UI thread, so each script call is marshalled
					// there and awaited from the worker.
					var locationText = await Dispatcher.UIThread.InvokeAsync(async () => {
						try {
							if (WeChatWebView == null) {
								return null;
							}
							return await WeChatWebView.InvokeScript(
								"(function(){try{return location.href||'';}catch(e){return '';}})()");
						} catch (Exception ex) {
							Log.Error($"WeChat location error:{ex}");
							return null;
						}
					});

					if (!string.IsNullOrWhiteSpace(locationText)) {
						// The script result may come back as a quoted string, so quotes are
						// stripped before parsing it as a URI.
						var locationCandidate = locationText.Trim().Trim('"');
						if (Uri.TryCreate(locationCandidate, UriKind.Absolute, out var loc)) {
							if (IsWeChatAuthCallback(loc)) {
								await Dispatcher.UIThread.InvokeAsync(() => {
									ShowAuthLoadingOverlay();
									TryNavigateAwayFromCallbackPage();
								});
								BeginFetchUserInfoAfterAuth(loc);
								break;
							}
						}
					}

					var pageText = await Dispatcher.UIThread.InvokeAsync(async () => {
						try {
							if (WeChatWebView == null) {
								return null;
							}
							return await WeChatWebView.InvokeScript(
								"(function(){try{return document.body?document.body.innerText:'';}catch(e){return '';}})()");
						} catch (Exception ex) {
							Log.Error($"WeChat page text error:{ex}");
							return null;
						}
					});

					// scanned only shortens the poll interval; confirmation is what triggers
					// user-info polling.
					if (!scanned && LooksLikeScanned(pageText)) {
						scanned = true;
					}
					if (!confirmedOnPhone && LooksLikePhoneConfirmed(pageText)) {
						confirmedOnPhone = true;
						await Dispatcher.UIThread.InvokeAsync(() => ShowAuthLoadingOverlay());
					}

					if (confirmedOnPhone && !_userInfoRequested) {
						Response<UserInfo> response = null;
						try {
							response = UserApi.GetWeChatUserInfo(ViewModel.State, 4);
						} catch (Exception ex) {
							Log.Error($"WeChat getUserInfo poll error:{ex}");
						}

						if (response != null && IsTerminalWeChatUserInfo(response)) {
							// Re-checked because a callback handler may have claimed the fetch
							// while this request was running.
							if (_userInfoRequested) {
								break;
							}
							_userInfoRequested = true;
							StopMonitor();
							UIAction.Run(() => {
								HandleUserInfoResponse(response);
							});
							break;
						}
					}
				} catch (OperationCanceledException) {
					break;
				} catch (Exception ex) {
					Log.Error($"WeChat scan monitor error:{ex}");
				}

				// 500 ms after a scan or confirmation is seen, 1500 ms while still waiting for a
				// scan.
				var delayMs = scanned || confirmedOnPhone ? 500 : 1500;
				try {
					await Task.Delay(delayMs, token);
				} catch (OperationCanceledException) {
					break;
				}
			}
		}, token);
	}

	/// <summary>
	/// Cancel then dispose; exceptions are ignored so teardown paths never throw, and nulling lets
	/// the next start create a fresh source.
	/// </summary>
	private void StopMonitor() {
		try {
			_monitorCts?.Cancel();
			_monitorCts?.Dispose();
		} catch {
			// ignored
		}
		_monitorCts = null;
	}

	/// <summary>
	/// Matches a fixed status phrase in the page text; empty or null text counts as not scanned.
	/// </summary>
	private static bool LooksLikeScanned(string pageText) {
		if (string.IsNullOrWhiteSpace(pageText)) {
			return false;
		}
		return pageText.Contains("扫码成功", StringComparison.Ordinal);
	}

	/// <summary>
	/// Any one of the four phrases counts as confirmation on the phone.
	/// </summary>
	private static bool LooksLikePhoneConfirmed(string pageText) {
		if (string.IsNullOrWhiteSpace(pageText)) {
			return false;
		}
		return pageText.Contains("成功登录", StringComparison.Ordinal)
			|| pageText.Contains("已确认", StringComparison.Ordinal)
			|| pageText.Contains("登录成功", StringComparison.Ordinal)
			|| pageText.Contains("已授权", StringComparison.Ordinal);
	}

	/// <summary>
	/// Only success, or code 30 whose Desc contains neither spelling of the no-authorized-user
	/// phrase, is terminal. Every other failure code, including -100000 and -100001, keeps polling.
	/// </summary>
	private static bool IsTerminalWeChatUserInfo(Response<UserInfo> response) {
		if (response.IsSuccess) {
			return true;
		}
		if (response.Code == -100001
			|| response.Code == -100000) {
			return false;
		}
		if (response.Code != 30) {
			return false;
		}
		var desc = response.Desc ?? string.Empty;
		if (desc.IndexOf("没有当前微信登陆授权用户", StringComparison.Ordinal) >= 0
			|| desc.IndexOf("没有当前微信登录授权用户", StringComparison.Ordinal) >= 0) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// URLs on the login path need only code=; any other URL needs both code= and state=. So
	/// ?code=a&amp;state=b matches on any path, while /wxpc/login?state=b does not.
	/// </summary>
	private static bool IsWeChatAuthCallback(Uri uri) {
		if (uri == null) {
			return false;
		}
		var path = uri.AbsolutePath ?? string.Empty;
		if (path.IndexOf("wxpc/login", StringComparison.OrdinalIgnoreCase) >= 0) {
			var pathQuery = uri.Query ?? string.Empty;
			return pathQuery.IndexOf("code=", StringComparison.OrdinalIgnoreCase) >= 0;
		}
		var query = uri.Query ?? string.Empty;
		return query.IndexOf("code=", StringComparison.OrdinalIgnoreCase) >= 0
			&& query.IndexOf("state=", StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>
	/// Code 30 opens account binding, a failure shows an error and restarts monitoring, and success
	/// updates the app user and raises the view model's success callback.
	/// </summary>
	private void HandleUserInfoResponse(Response<UserInfo> response) {
		try {
			if (response.Code == 30) {
				if (!IsTerminalWeChatUserInfo(response)) {
					_userInfoRequested = false;
					StartScanMonitor(forceWaitAuth: true);
					return;
				}
				// The owner is resolved before the host dialog closes, so the binding dialog gets
				// a window that stays open.
				var host = GetMainWindowOwner();
				CloseHostDialog();
				var bindView = new BindUserAccountView(ViewModel.State, ViewModel.LoginThirdAction);
				bindView.ViewModel.LoginSuccess += (sd, ea) => {
					try {
						if (ViewModel._modifySuccess != null) {
							ViewModel._modifySuccess(this, new DataEventArgs<string>(ViewModel.Account));
						}
					} catch (Exception ex) {
						Log.Error($"Error:{ex}");
					}
				};
				bindView.ShowDialog(host);
				ViewModel.IsModifying = false;
				return;
			}

			if (!response.IsSuccess) {
				ShowError(response.Code);
				ViewModel.IsModifying = false;
				_userInfoRequested = false;
				if (IsLoaded) {
					StartScanMonitor();
				}
				return;
			}

			CloseHostDialog();
			try {
				// IsLogined is set first and then reversed, together with the additional and
				// storage data, when the response carries no user.
				AppViewModel.Instance.User.UpdateUserInfo(response.Data);
				AppViewModel.Instance.User.IsLogined = true;
				if (response.Data == null) {
					AppViewModel.Instance.User.IsLogined = false;
					AppViewModel.Instance.User.UpdateUserAdditionInfo(null);
					AppViewModel.Instance.User.UpdateStorageData(null);
				}
				if (ViewModel._modifySuccess != null) {
					ViewModel._modifySuccess(this, new DataEventArgs<string>(ViewModel.Account));
				}
			} catch (Exception ex) {
				Log.Error($"WeChat update user after login error:{ex}");
			}
			ViewModel.IsModifying = false;
		} catch (Exception ex) {
			Log.Error($"Error:{ex}");
			ViewModel.IsModifying = false;
			_userInfoRequested = false;
		}
	}

	/// <summary>
	/// Prefers the MainWindow from dependency injection, then the desktop lifetime's main window,
	/// and throws when neither exists.
	/// </summary>
	private static global::Avalonia.Controls.Window GetMainWindowOwner() {
		if (App.ServiceProvider != null) {
			return App.ServiceProvider.GetRequiredService<global::norlenex.Editor.Views.MainWindow>();
		}
		var lifetime = global::Avalonia.Application.Current?.ApplicationLifetime
			as global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
		var window = lifetime?.MainWindow;
		if (window == null) {
			throw new global::System.InvalidOperationException("No owner window for WeChat bind dialog.");
		}
		return window;
	}

	/// <summary>
	/// The field is cleared before Close so re-entrant calls fall through to OwnerWindow instead of
	/// closing the same dialog twice.
	/// </summary>
	private void CloseHostDialog() {
		StopMonitor();
		try {
			if (_hostDialog != null) {
				var dlg = _hostDialog;
				_hostDialog = null;
				dlg.Close(ButtonResult.Ok);
				return;
			}
			OwnerWindow?.Close();
		} catch (Exception ex) {
			Log.Error($"Close WeChat login dialog error:{ex}");
		}
	}

	/// <summary>
	/// The dialog closes only after the user dismisses the error; ShowErrorAsync catches its own
	/// exceptions, so this async void does not throw.
	/// </summary>
	private async void ShowErrorAndClose(int code) {
		await ShowErrorAsync(code);
		CloseHostDialog();
		ViewModel.IsModifying = false;
	}

	private async void ShowError(int code) {
		await ShowErrorAsync(code);
	}

	private async Task ShowErrorAsync(int code) {
		try {
			var message = ResolveErrorMessage(code);
			// The host dialog is preferred as owner so the message box stacks above it rather than
			// the main window.
			Window owner = _hostDialog ?? GetMainWindowOwner();
			await CustomMessageBox.ShowAsync(
				message,
				ResourceUtil.GetString("MessageBox.Caption"),
				ButtonEnum.Ok,
				true,
				null,
				owner);
		} catch (Exception ex) {
			Log.Error($"Show WeChat login error:{ex}");
		}
	}

	/// <summary>
	/// Builds the key from the ErrorCode name, and an undefined code gives its number as the name.
	/// If the lookup is empty or echoes the key, number or name, it falls back to the generic
	/// WeChat failure text and then to a built-in message.
	/// </summary>
	internal static string ResolveErrorMessage(int code) {
		var resourceKey = "ErrorCode." + ((ErrorCode)code).ToString();
		var message = ResourceUtil.GetString(resourceKey);
		if (string.IsNullOrWhiteSpace(message) || message == resourceKey || message == code.ToString()
			|| message == ((ErrorCode)code).ToString()) {
			message = ResourceUtil.GetString("ErrorCode.WeChatLoginFailure");
		}
		if (string.IsNullOrWhiteSpace(message)) {
			message = "操作失败，请重试";
		}
		return message;
	}

	public override string GetTitle() {
		return ResourceUtil.GetString("WeChatLoginView.Title");
	}

	/// <summary>
	/// Hosts this view in a fixed 500x600 modal over MainWindow, then clears the field and stops
	/// polling after the dialog closes, however it closed.
	/// </summary>
	public async void ShowDialog(string caption) {
		var ownerWindow = App.ServiceProvider.GetRequiredService<global::norlenex.Editor.Views.MainWindow>();
		_hostDialog = CustomMessageBox.GetNewInstance(null, caption, ButtonEnum.Ok, false, this);
		_hostDialog.Width = 500;
		_hostDialog.Height = 600;
		await _hostDialog.ShowDialog<ButtonResult>(ownerWindow);
		_hostDialog = null;
		StopMonitor();
	}
}
