/*
 * Offers app-install reward tasks through the vendor app store SDK, using one shared manager
 * instance. SetConfig stores the merchant credentials. Each public call first initializes the SDK
 * from them if it is not yet initialized, and throws LoginException if that fails. CanDoTaskAsync
 * gates a task on login, store installation and a non-empty promoted list; a caller can then fetch
 * that list and pass a chosen app to DownloadAndInstallAppAsync. The VIP type is sent as the entry
 * position on every request.
 */
using Torlavex.Common.TorlavexDev;
using Torlavex.LenovoApi.Models.LenovoDistribution;
using Torlavex.LenovoSdk;
using Torlavex.LenovoSdk.Models;
using Torlavex.LenovoSdk.Models.Distribution;
using Torlavex.Models.App;
using Torlavex.Server.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Interop;

namespace Torlavex.AppBase.LenovoPay
{
    public class LenovoDistributionManager
    {
        /// <summary>
        /// Lazy's default thread-safe mode builds the single instance once, on the first access to
        /// Instance, even when callers arrive concurrently.
        /// </summary>
        private static readonly Lazy<LenovoDistributionManager> _instance = new Lazy<LenovoDistributionManager>(() =>
        {
            return new LenovoDistributionManager();
        });

        public static LenovoDistributionManager Instance => _instance.Value;

        /// <summary>
        /// The manager owns this copy of the settings; SetConfig writes into it and does not keep
        /// the caller's object.
        /// </summary>
        private readonly LenovoDistributionConfig _config = new LenovoDistributionConfig();

        private LenovoDistributionManager() { }


        /// <summary>
        /// A null config is ignored, and a blank NotifyUrl keeps the previous one. AppId, MchId and
        /// Key are read only when the SDK gets initialized, so values set after the first
        /// successful init never reach the SDK. NotifyUrl is read on every request.
        /// </summary>
        public void SetConfig(LenovoDistributionConfig config)
        {
            if (config == null)
                return;

            _config.MchId = config.MchId;
            _config.AppId = config.AppId;
            _config.Key = config.Key;
            if (!string.IsNullOrWhiteSpace(config.NotifyUrl))
            {
                _config.NotifyUrl = config.NotifyUrl;
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: login, then store installed, then
        /// the promoted list. The list is fetched only when both earlier checks pass. An init
        /// failure throws instead of returning false.
        /// </summary>
        public async Task<bool> CanDoTaskAsync(VipType vipType)
        {
            if (!LenovoSdkHelper.IsInit)
            {
                bool initResult = LenovoSdkHelper.Init(new LenovoSdkConfig()
                {
                    AppId = _config.AppId,
                    MchId = _config.MchId,
                    Key = _config.Key
                });
                if (!initResult)
                    throw new LoginException($"lenovo sdk init error {LenovoSdkHelper.LastResultCode}");
            }

            if (string.IsNullOrWhiteSpace(AppManager.Current.Account?.User?.LoginId))
            {
                TorlavexDev.Logger.Info($"没有登录，不能做任务哟！", nameof(CanDoTaskAsync));
                return false;
            }

            // The store check runs on a thread-pool thread so the caller's thread is not blocked
            // while it runs.
            bool isInstalledStore = await Task.Run(() =>
            {
                return LenovoSdkHelper.IsLeAppStoreInstalled(new LenovoSdkPromotionalAppListParams());
            });
            if (!isInstalledStore)
            {
                TorlavexDev.Logger.Info($"未安装联想应用商店，不能做任务哟！", nameof(CanDoTaskAsync));
                return false;
            }

            var apps = await GetPromotionalAppListAsync(vipType);

            if (apps==null || (!apps.Any()))
            {
                TorlavexDev.Logger.Info($"联想下发可安装的程序列表为空，不能做任务哟！", nameof(CanDoTaskAsync));
                return false;
            }
            return true;
        }

        public Task<List<LenovoDistributionPromotionalApp>> GetPromotionalAppListAsync(VipType vipType)
        {
            if (!LenovoSdkHelper.IsInit)
            {
                bool initResult = LenovoSdkHelper.Init(new LenovoSdkConfig()
                {
                    AppId = _config.AppId,
                    MchId = _config.MchId,
                    Key = _config.Key
                });
                if (!initResult)
                    throw new LoginException($"lenovo sdk init error {LenovoSdkHelper.LastResultCode}");
            }

            // The request is built inside the task, so LoginId is read when the task runs, not
            // when this method is called.
            return Task.Run(() =>
            {
                var req = new LenovoSdkPromotionalAppListParams();
                req.UserId = AppManager.Current.Account.User.LoginId;
                // The entry position is the enum's numeric value as text, so a VipType with value
                // 3 sends "3".
                req.EntryPos = ((int)vipType).ToString();
                req.NotifyUrl = this._config.NotifyUrl;

                return LenovoSdkHelper.GetPromotionalAppList(req, 1048576);
            });
        }

        /// <summary>
        /// The SDK receives parentWindow's native handle, which is zero if the window has not been
        /// created yet.
        /// </summary>
        public Task<bool> DownloadAndInstallAppAsync(System.Windows.Window parentWindow, LenovoDistributionPromotionalApp app, VipType vipType)
        {
            if (!LenovoSdkHelper.IsInit)
            {
                bool initResult = LenovoSdkHelper.Init(new LenovoSdkConfig()
                {
                    AppId = _config.AppId,
                    MchId = _config.MchId,
                    Key = _config.Key
                });
                if (!initResult)
                    throw new LoginException($"lenovo sdk init error {LenovoSdkHelper.LastResultCode}");
            }

            var req = new LenovoSdkDownloadAppParams();
            req.UserId = AppManager.Current.Account.User.LoginId;
            req.EntryPos = ((int)vipType).ToString();
            req.NotifyUrl = this._config.NotifyUrl;
            req.SoftId = app.SoftId;
            req.SoftName = app.SoftName;
            req.ImPkgId = app.ImPkgId;
            req.ImPkgName = app.PkgDesc;

            // DownloadApp runs synchronously on the calling thread, and Task.FromResult only wraps
            // its result in an already completed task.
            return Task.FromResult(LenovoSdkHelper.DownloadApp(req, new WindowInteropHelper(parentWindow).Handle, ""));
        }
    }
}
