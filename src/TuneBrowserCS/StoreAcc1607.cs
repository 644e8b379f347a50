/*
 * Works out and buys the app's edition through the Windows Store, and reports the outcome as an
 * integer result code. A caller first runs NewCommand to set the command, OS version and license
 * index, then runs ProcCommand or ProcCommandAsync. For Query and Purchase, the versioned roaming
 * application data is migrated and inspected first; then add-on licenses are read or a purchase is
 * requested. If the query finds no full-edition add-on, it falls back to a full-edition marker and
 * a first-launch date kept in roaming settings under keys prefixed by machine and user name, and
 * turns that date into remaining trial days. Steps and errors go to a debug log and a user log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.Services.Store;
using PELRIZO;
using Windows.Storage;
using Windows.Foundation;
using System.Linq;
using System.Windows;
using Microsoft.VisualBasic;

namespace TuneBrowserCS
{
    /// <summary>
    /// Keeps per-command state between calls: NewCommand sets the command, OS and index that
    /// ProcCommandAsync reads. InitRoamingData records the previous data version for
    /// AdjustRoamingDataV2 and CheckRoamingDate. CheckLocality caches the roaming flag used before
    /// every roaming write or read.
    /// </summary>
    class StoreAcc1607
    {
        /// <summary>
        /// Trial length in days. It is also the top of the range of query results meaning "days
        /// left", so results 1 to 31 are trial days and every other code sits above them.
        /// </summary>
        const int LicRTrialMax = 31;
        /// <summary>
        /// Query result codes: 100 is full edition, 101 is free (the starting value), 102 means no
        /// Store access (OS below 10, or an error HRESULT outside the masked range), and 109 means
        /// an exception was caught.
        /// </summary>
        const int LicRFullEdition = 100;
        const int LicRFreeEdition = 101;
        const int LicRNoStoreAcc = 102;
        const int LicRErrorEdition = 109;
        /// <summary>
        /// Returned by both query and purchase when GetAssociatedStoreProductsAsync yields no
        /// products and no maskable error.
        /// </summary>
        const int PurRNoProduct = 253;
        /// <summary>
        /// Returned by purchase instead of 102 when the OS version given to NewCommand is below 10.
        /// </summary>
        const int PurROSNot10 = 254;
        const int PurROSNotSupport = 255;
        /// <summary>
        /// Threshold for masked Store errors: a value from ListStoreProduct at or above 0x6000 is
        /// passed back to the caller unchanged rather than read as a product count.
        /// </summary>
        const int PurRHResult803F = 0x6000;
        /// <summary>
        /// MaskHResultToRslt keeps only the low 16 bits of errors at or above this value, so
        /// 0x803F6107 becomes 0x6107.
        /// </summary>
        const uint PurRHResult803FBase = 0x803F0000;
        /// <summary>
        /// Lists the same names in the same order as StorePurchaseStatus, so its values match the
        /// integer ProcLicPurchase returns.
        /// </summary>
        public enum PurchaseStatus
        {
            Succeeded,
            AlreadyPurchased,
            NotPurchased,
            NetworkError,
            ServerError
        }
        /// <summary>
        /// Fixed past date used as a fallback. It is more than 31 days before today, so a trial
        /// computed from it has no days left, and a missing or mismatched launch date ends the
        /// trial.
        /// </summary>
        const string m_strOldDate = "2012/12/12 0:00:00";
        /// <summary>
        /// Store IDs of add-ons that grant the full edition; ProcLicPurchase's index selects one of
        /// them, so valid indexes are 0 and 1.
        /// </summary>
        string[] FullEditionIDs = new string[] { "9NBLGGH42K9C", "9NBLGGH43PMD" };
        /// <summary>
        /// Matching one of these IDs is only logged and does not change the query result.
        /// </summary>
        string[] TestEditionIDs = new string[] { "9PJKWH43LQQ9", };
        int m_nOSVersion = 0;
        int m_nLicIndex = 0;
        /// <summary>
        /// ApplicationData version as it was before migration. A value of 0 is treated as a first
        /// run by AdjustRoamingDataV2 and CheckRoamingDate.
        /// </summary>
        uint m_uiPrvVersion = 0;
        bool m_fDataUpdated = false;
        /// <summary>
        /// Set once roaming locality is seen and never cleared, so CheckLocality stops re-querying
        /// after that.
        /// </summary>
        bool m_fRoaming = false;
        string m_strCommand = "";
        const bool EnableTrial = true;
        /// <summary>
        /// Product kinds passed to GetAssociatedStoreProductsAsync; only durable add-ons are
        /// listed.
        /// </summary>
        string[] m_productKinds = { "Durable" };
        EasyLog m_dbgLog = new EasyLog("TBHelperTextAreaMMF_EZL");
        EasyLog m_usrLog = new EasyLog("TBHelperTextAreaMMF_USR");

        public StoreAcc1607()
        {

        }

        public void Log(string s)
        {
            m_dbgLog.Log(s);
        }
        /// <summary>
        /// Writes the line to both the debug log and the user log.
        /// </summary>
        public void LogUsr(string s)
        {
            m_dbgLog.Log(s);
            m_usrLog.Log(s);
        }
        /// <summary>
        /// Closes both logs opened by NewCommand.
        /// </summary>
        public void EndLog()
        {
            m_dbgLog.EndLog();
            m_usrLog.EndLog();
        }
        /// <summary>
        /// Must run before ProcCommand, because the command string, OS version and index it stores
        /// decide what ProcCommandAsync does. The logs are named from the command plus the index,
        /// for example "Purchase1".
        /// </summary>
        public void NewCommand(int nOS, string cmd, int nLicIndex, string strLogBase)
        {
            m_dbgLog.InitEasyLog(EasyLog.LogType.EZLog, strLogBase, cmd + nLicIndex.ToString(), IsLorretraUser());
            m_usrLog.InitEasyLog(EasyLog.LogType.User, strLogBase,  cmd + nLicIndex.ToString(), IsLorretraUser());
            m_strCommand = cmd;
            m_nOSVersion = nOS;
            m_nLicIndex = nLicIndex;

            LogUsr("NewCommand");
            Log("- OS     : " + m_nOSVersion.ToString());
            Log("- CMD    : " + m_strCommand);
            Log("- Index  : " + m_nLicIndex.ToString());
            Log("- Machine: " + System.Environment.MachineName);
            Log("- User   : " + System.Environment.UserName);
        }
        public bool IsQuery()
        {
            return m_strCommand == "Query";
        }
        public bool IsPurchase()
        {
            return m_strCommand == "Purchase";
        }
        public bool IsFeedbackHub()
        {
            return m_strCommand == "FeedbackHub";
        }

        /// <summary>
        /// Query returns a license code and Purchase returns a purchase status or error code; any
        /// other command returns 0. Roaming data is initialized first, so the version migration and
        /// the locality flag are settled before roaming keys are read or written.
        /// </summary>
        public async Task<int> ProcCommandAsync()
        {
            LogUsr("ProcCommand");
            if (IsQuery())
            {
                if (m_nOSVersion < 10)
                {
                    LogUsr("OS is under 10.");
                    return LicRNoStoreAcc;
                }
                await InitRoamingData();
                EnumRoamingDataIf();
                return await ProcLicQuery();
            }
            if (IsPurchase())
            {
                if (m_nOSVersion < 10)
                {
                    LogUsr("OS is under 10.");
                    return PurROSNot10;
                }
                await InitRoamingData();
                EnumRoamingDataIf();
                return await ProcLicPurchase(m_nLicIndex);
            }

            IsFeedbackHub();

            return 0;
        }
        /// <summary>
        /// Blocks the calling thread until the async work finishes. A fault surfaces from Wait as
        /// an AggregateException rather than as the original exception.
        /// </summary>
        public int ProcCommand()
        {
            var t = ProcCommandAsync();
            t.Wait();
            return t.Result;
        }

        /// <summary>
        /// Matches by substring, so any SkuStoreId that contains a listed product ID counts,
        /// whatever its SKU suffix.
        /// </summary>
        private bool IsFullEditionKey(string skuid)
        {
            foreach (var s in FullEditionIDs)
            {
                if (skuid.Contains(s))
                    return true;
            }
            return false;
        }
        private bool IsTestEditionKey(string skuid)
        {
            foreach (var s in TestEditionIDs)
            {
                if (skuid.Contains(s))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// An hr is kept only if, as unsigned, it is at or above 0x803F0000; then its low 16 bits
        /// are returned. Any other value maps to 102; for example 0x80070005 gives 102.
        /// </summary>
        private int MaskHResultToRslt(int hr)
        {
            uint uiHr = (uint)hr;

            if (uiHr >= PurRHResult803FBase)
            {
                uiHr &= 0xffff;
                return (int)uiHr;
            }

            return LicRNoStoreAcc;
        }


        /// <summary>
        /// 布教品一覧の取得.
        /// </summary>
        /// <param name="scontext">StoreContextインスタンス</param>
        /// <returns>0以上ならば, エラーHResult.
        /// それ未満ならば, ヒットした数の値(正値で返る.)</returns>
        private async Task<int> ListStoreProduct(StoreContext scontext)
        {
            // The result is 0 when there are no products and no error, the masked error code when
            // there are no products but there is an error, and the product count whenever products
            // exist, even if an error was also reported.
            Log("Checking Store Products.");
            int nRslt = 0;

            // Copied into a new list so the field's array is not handed to the Store API.
            List<string> productKinds = new List<string>(m_productKinds);
            StoreProductQueryResult result = await scontext.GetAssociatedStoreProductsAsync(productKinds);
            if (result.ExtendedError != null)
            {
                LogUsr("StoreContext: ExtendedError: " + result.ExtendedError.Message);
                nRslt = result.ExtendedError.HResult;
                nRslt = MaskHResultToRslt(nRslt);
            }
            if (result.Products.Count <= 0)
            {
                LogUsr("StoreContext: No StoreProducts.");
            }
            else
            {
                Log("StoreProducts count: " + result.Products.Count.ToString());
            }
            if (result.Products.Count > 0)
            {
                nRslt = result.Products.Count;
            }
            // The leading characters of each Store ID are replaced with asterisks before logging,
            // so full IDs do not appear in the log.
            foreach (var p in result.Products)
            {
                string s = p.Value.StoreId;
                if (s.Length >= 5)
                {
                    char[] chrs = s.ToCharArray();
                    for (int i = 0; i < 6; i++)
                        chrs[i] = '*';
                    s = new string(chrs);
                }

                Log("- Store Product: " + s);
            }

            return nRslt;
        }

        /// <summary>
        /// Starts from 101 (free). A full-edition add-on license raises it to 100 and records that
        /// in roaming data. If no such license is found, the roaming full-edition marker is
        /// checked, then the launch date, which may give 1 to 31 trial days. An exception gives
        /// 109.
        /// </summary>
        public async Task<int> ProcLicQuery()
        {
            int nRslt = LicRFreeEdition;

            try
            {
                StoreContext scontext = StoreContext.GetDefault();
                // A desktop process has no core window, so the StoreContext is tied to this
                // process's main window handle before any Store calls are made.
                IInitializeWithWindow initWindow = (IInitializeWithWindow)(object)scontext;
                IntPtr hWndParent = Process.GetCurrentProcess().MainWindowHandle;
                Log("HWND: " + hWndParent.ToString());
                initWindow.Initialize(hWndParent);

                int nProdState = await ListStoreProduct(scontext);
                Log("ListStoreProduct result: " + nProdState.ToString());
                // Zero means the Store listed no products, so the license check is skipped.
                if (nProdState <= 0)
                    return PurRNoProduct; // No Products.
                // Store errors masked to 0x6000 or above, such as not being signed in, go back to
                // the caller unchanged.
                if (nProdState >= PurRHResult803F)
                    return nProdState; // Without Store login etc.

                StoreAppLicense adk = await scontext.GetAppLicenseAsync();
                if (adk != null)
                {
                    Log("Store AddOnLicenses contains " + adk.AddOnLicenses.Count.ToString());
                    // Every add-on license is checked; any full-edition match sets 100. IsActive
                    // is only logged and does not affect the result.
                    foreach (KeyValuePair<string, StoreLicense> license in adk.AddOnLicenses)
                    {
                        using (new EasyLog.LogNest(m_dbgLog))
                        {
                            StoreLicense addOnLicense = license.Value;
                            if (addOnLicense != null)
                            {
                                if (IsFullEditionKey(addOnLicense.SkuStoreId))
                                {
                                    Log("これです.");
                                    nRslt = LicRFullEdition;
                                    // Persists the full edition so a later query whose Store
                                    // license lookup finds nothing can still report 100 through
                                    // CheckEStateRoaming.
                                    SaveEStateRoaming(nRslt);
                                }
                                else if (IsTestEditionKey(addOnLicense.SkuStoreId))
                                {
                                    Log("検証用です.");
                                }
                                else
                                {
                                    Log("これではありません.");
                                }

                                if (addOnLicense.IsActive)
                                {
                                    Log("- 活性です.");
                                }
                                else
                                {
                                    Log("- 非活性です?");
                                }
                            }
                            else { Log("なぜか null です."); }
                        }
                    }
                }
                else { Log("ストアライセンスが取得できません."); }
                scontext = null;
                // Only runs while the result is still 101; a found full edition (100) skips both
                // fallbacks.
                if (nRslt >= LicRFreeEdition) { Log("見つかりません1. ローミングデータを確認します."); nRslt = CheckEStateRoaming(nRslt); }
                // CheckRoamingDate returns 1 to 31 while trial days remain; otherwise the value
                // stays 101.
                if (nRslt >= LicRFreeEdition) { Log("見つかりません2. TSpanを確認します."); nRslt = CheckRoamingDate(nRslt); if (nRslt <= LicRTrialMax) { Log("TSpanが確定しました: " + nRslt.ToString()); };  }
            }
            catch (ArgumentException ex)
            {
                LogUsr("ProcQ: Caught ArgumentException: " + ex.Message);
                Log(ex.ToString());
                nRslt = LicRErrorEdition;
            }
            catch (Exception ex)
            {
                LogUsr("ProcQ: Caught Exception: " + ex.Message);
                Log(ex.ToString());
                nRslt = LicRErrorEdition;
            }
            Log("DataChangeHandler called: " + m_fDataUpdated.ToString());

            return nRslt;
        }
        /// <summary>
        /// Returns -1 for a bad index or a caught exception, 253 or a masked Store error from the
        /// product check, and otherwise the StorePurchaseStatus as an integer.
        /// </summary>
        public async Task<int> ProcLicPurchase(int index)
        {
            int nStatus = -1;
            try
            {
                Log("Index: " + index.ToString());
                // Guards the FullEditionIDs lookup below; any index outside 0 to 1 returns -1
                // before the Store is contacted.
                if (!(0 <= index && index < FullEditionIDs.Length))
                {
                    return nStatus;
                }

                StoreContext scontext = StoreContext.GetDefault();
                IInitializeWithWindow initWindow = (IInitializeWithWindow)(object)scontext;
                IntPtr hWndParent = Process.GetCurrentProcess().MainWindowHandle;
                Log("HWND: " + hWndParent.ToString());
                initWindow.Initialize(hWndParent);

                int nProdState = await ListStoreProduct(scontext);
                Log("ListStoreProduct result: " + nProdState.ToString());
                if (nProdState <= 0)
                    return PurRNoProduct; // No Products.
                if (nProdState >= PurRHResult803F)
                    return nProdState; // Without Store login etc.


                Log("Calling scontext.RequestPurchaseAsync: " + index.ToString());
                // Shows the Store purchase dialog for the selected full-edition add-on, owned by
                // the window set above.
                StorePurchaseResult result = await scontext.RequestPurchaseAsync(FullEditionIDs[index]);
                if (result.ExtendedError != null)
                {
                    Log("ExtendedError Msg    : " + result.ExtendedError.Message);
                    Log("ExtendedError HRESULT: " + result.ExtendedError.HResult.ToString("X"));
                }
                switch (result.Status)
                {
                    case StorePurchaseStatus.Succeeded:
                        Log("Succeeded.");
                        // Both a new purchase and an existing one record the full edition in
                        // roaming data, so later queries can fall back to it.
                        SaveEStateRoaming(LicRFullEdition);
                        break;

                    case StorePurchaseStatus.AlreadyPurchased:
                        Log("AlreadyPurchased.");
                        SaveEStateRoaming(LicRFullEdition);
                        break;

                    case StorePurchaseStatus.NotPurchased:
                        Log("NotPurchased.");
                        break;

                    case StorePurchaseStatus.NetworkError:
                        Log("NetworkError.");
                        break;

                    case StorePurchaseStatus.ServerError:
                        Log("ServerError.");
                        break;

                    default:
                        Log("Error.");
                        break;
                }
                // Set only after the switch, so an exception thrown before this point leaves -1.
                nStatus = (int)result.Status;
                scontext = null;
            }
            catch (ArgumentException ex)
            {
                LogUsr("ProcP: Caught ArgumentException: " + ex.Message);
                Log(ex.ToString());
            }
            catch (Exception ex)
            {
                LogUsr("ProcP: Caught Exception: " + ex.Message);
                Log(ex.ToString());
            }
            return nStatus;
        }

        /// <summary>
        /// Brings the ApplicationData version to 2, running the migration when the stored version
        /// is older. It then subscribes to DataChanged and returns the roaming locality flag.
        /// </summary>
        async Task<bool> InitRoamingData()
        {
            LogUsr("InitRD.");

            try
            {
                uint uiExpVersion = 2;

                // Captured before SetVersionAsync, so both the migration handler and
                // CheckRoamingDate see the old version rather than 2.
                m_uiPrvVersion = ApplicationData.Current.Version;
                Log("ApplicationData version : " + m_uiPrvVersion.ToString());

                if (uiExpVersion != m_uiPrvVersion)
                {
                    Log("Updating ApplicationData version to " + uiExpVersion.ToString());
                    /// newer version:
                    /// https://docs.microsoft.com/uwp/api/windows.storage.applicationdata?view=winrt-22000
                    await ApplicationData.Current.SetVersionAsync(uiExpVersion, r =>
                    {
                        // The deferral keeps the version change open until AdjustRoamingDataV2 has
                        // finished writing settings.
                        var deferral = r.GetDeferral();

                        if (m_uiPrvVersion < 2)
                        {
                            AdjustRoamingDataV2();
                        }

                        deferral.Complete();
                    });
                }

                ApplicationData current = ApplicationData.Current;
                // Subscribes on each call; the handler only sets m_fDataUpdated, which
                // ProcLicQuery logs at the end.
                current.DataChanged += DataChangeHandler;
            }
            catch (Exception ex)
            {
                LogUsr("InitRD: Caught Exception: " + ex.Message);
                Log(ex.ToString());
            }

            Log("Calling CheckLocality()");
            // Runs even after a caught exception, so the roaming flag is still determined.
            return CheckLocality();
        }
        private void DataChangeHandler(ApplicationData appData, object o)
        {
            Log("DataChangeHandler called.");
            m_fDataUpdated = true;
        }
        /// <summary>
        /// Re-reads RoamingSettings.Locality on every call until it reports Roaming, then keeps
        /// returning true from the cache. A read that throws leaves the flag false.
        /// </summary>
        private bool CheckLocality()
        {
            if (!m_fRoaming)
            {
                try
                {
                    LogUsr("CheckLC.");
                    ApplicationDataLocality nLocality;
                    nLocality = ApplicationData.Current.RoamingSettings.Locality;
                    Log("Locality: " + nLocality.ToString());
                    m_fRoaming = (nLocality == ApplicationDataLocality.Roaming);
                }
                catch (Exception ex)
                {
                    LogUsr("CheckLC: Caught Exception: " + ex.Message);
                    Log(ex.ToString());
                }
            }
            return m_fRoaming;
        }
        /// <summary>
        /// Version 2 migration: gives existing launch dates a matching EDate entry so
        /// CheckRoamingDate accepts them.
        /// </summary>
        void AdjustRoamingDataV2()
        {
            try
            {
                LogUsr("AdjustRDV2.");
                var settings = ApplicationData.Current.RoamingSettings;
                string sKeyAssociated = CalcLaunchDateKey();
                string sEDateKey = CalcEDateKey();
                string sValue = m_strOldDate;

                if (settings.Values.ContainsKey(sKeyAssociated))
                {
                    sValue = settings.Values[sKeyAssociated].ToString();
                }
                // Previous version 0 with no launch date is a fresh install; nothing is written,
                // and CheckRoamingDate later creates both keys itself.
                if (m_uiPrvVersion == 0 && sValue == m_strOldDate)
                {
                    // fresh install.
                }
                else
                {
                    // An existing EDate is left alone. When no launch date exists, the EDate is
                    // built from the fallback date instead.
                    if (!settings.Values.ContainsKey(sEDateKey))
                    {
                        Log("Creating EKey: " + sValue);
                        settings.Values[sEDateKey] = ProfileValue.Pack(sValue, sEDateKey);
                    }
                }

            }
            catch (Exception ex)
            {
                LogUsr("AdjustRDV2: Caught Exception: " + ex.Message);
                Log(ex.ToString());
            }

        }


        /// <summary>
        /// Only for the user names accepted by IsLorretraUser. Each roaming key is logged with its
        /// value, with this machine's known keys replaced by short labels.
        /// </summary>
        void EnumRoamingDataIf()
        {
            if (IsLorretraUser())
            {
                try
                {

                    LogUsr("EnumRD.");
                    var settings = ApplicationData.Current.RoamingSettings;
                    Log("RoamingData: " + settings.Values.Count.ToString());

                    Log("- Base: " + CalcLaunchBaseKey());

                    foreach (var key in settings.Values.Keys)
                    {
                        string skey = key;
                        if (key == CalcLaunchTBKey()) skey = "<LaunchTB>";
                        if (key == CalcLaunchDateKey()) skey = "<LaunchDT>";
                        if (key == CalcEStateKey()) skey = "<EState>  ";
                        if (key == CalcEDateKey()) skey = "<EDate>   ";

                        Log("- Key:[" + skey + "] - Value:[" + settings.Values[key].ToString() + "]");
                    }
                }
                catch (Exception ex)
                {
                    LogUsr("EnumRD: Caught Exception: " + ex.Message);
                    Log(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Roaming settings are shared across a user's devices, so every key is prefixed with
        /// machine and user name; for example, HOST and user give "HOST.user.LaunchDate".
        /// </summary>
        static string CalcLaunchBaseKey()
        {
            string sBase = Environment.MachineName + "." + Environment.UserName;
            return sBase;
        }
        static string CalcLaunchTBKey()
        {
            return CalcLaunchBaseKey() + ".LaunchTB";
        }
        static string CalcLaunchDateKey()
        {
            return CalcLaunchBaseKey() + ".LaunchDate";
        }

        static string CalcEStateKey()
        {
            return CalcLaunchBaseKey() + ".TB.EState";
        }

        static string CalcEDateKey()
        {
            return CalcLaunchBaseKey() + ".TB.EDate";
        }

        /// <summary>
        /// Writes only when locality is roaming. The stored string comes from ProfileValue.Pack of
        /// the edition and the key, the same call that CheckEStateRoaming compares against.
        /// </summary>
        void SaveEStateRoaming(int nEdition)
        {
            if (CheckLocality())
            {
                try
                {
                    LogUsr("SaveESR.");
                    var settings = ApplicationData.Current.RoamingSettings;

                    string key = CalcEStateKey();
                    string value = ProfileValue.Pack(nEdition, key);

                    settings.Values[key] = value;
                }
                catch (Exception ex)
                {
                    LogUsr("SaveESR: Caught Exception: " + ex.Message);
                    Log(ex.ToString());
                }
            }
            else
            {
                LogUsr("SaveESR: NoCheckLC.");
            }
        }
        /// <summary>
        /// Overwrites the marker with an empty string, which never equals the packed full-edition
        /// value in CheckEStateRoaming.
        /// </summary>
        void EraseEStateRoaming()
        {
            if (CheckLocality())
            {
                try
                {
                    LogUsr("EraseESR.");
                    var settings = ApplicationData.Current.RoamingSettings;

                    string key = CalcEStateKey();

                    settings.Values[key] = "";
                }
                catch (Exception ex)
                {
                    LogUsr("EraseESR: Caught Exception: " + ex.Message);
                    Log(ex.ToString());
                }
            }
            else
            {
                LogUsr("SaveESR: NoCheckLC.");
            }
        }
        /// <summary>
        /// Returns 100 only when the stored marker equals ProfileValue.Pack(100, key); a missing
        /// key, a mismatch, a non-roaming locality or an exception returns nEdition unchanged.
        /// </summary>
        int CheckEStateRoaming(int nEdition)
        {
            if (CheckLocality())
            {
                try
                {
                    LogUsr("CheckESR.");
                    var settings = ApplicationData.Current.RoamingSettings;

                    string key = CalcEStateKey();
                    if (settings.Values.ContainsKey(key))
                    {
                        string sEState = Convert.ToString(settings.Values[key]);
                        Log("ローミングデータがあったです: " + sEState);
                        if (sEState == ProfileValue.Pack(LicRFullEdition, key))
                        {
                            Log("EState が合致しました.");
                            nEdition = LicRFullEdition;
                        }
                        else
                        {
                            Log("EState が合致しませんでした.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUsr("CheckESR: Caught Exception: " + ex.Message);
                    Log(ex.ToString());
                }
            }
            else
            {
                LogUsr("SaveESR: NoCheckLC.");
            }
            return nEdition;
        }

        /// <summary>
        /// Counts launches and finds the first-launch date, then returns the days left in a 31-day
        /// trial, or nEdition unchanged if none are left.
        /// </summary>
        int CheckRoamingDate(int nEdition)
        {
            if (CheckLocality())
            {
                try
                {
                    LogUsr("CheckRDT.");
                    var settings = ApplicationData.Current.RoamingSettings;
                    DateTime dtCurr;

                    string sKeyLaunchTB = CalcLaunchTBKey();
                    string sKeyAssociated = CalcLaunchDateKey();

                    string sValueLaunchTB = "0";
                    if (settings.Values.ContainsKey(sKeyLaunchTB))
                    {
                        sValueLaunchTB = Convert.ToString(settings.Values[sKeyLaunchTB]);
                        Log("LaunchTB Current: " + sValueLaunchTB);
                        if (string.IsNullOrEmpty(sValueLaunchTB)) { sValueLaunchTB = "0"; }
                    }
                    // Empty or missing counters start from "0", so the first counted launch stores
                    // "1".
                    int nLaunchTB = PelrizoUtil.ParseInt(sValueLaunchTB) + 1;
                    settings.Values[sKeyLaunchTB] = nLaunchTB.ToString();
                    Log("LaunchTB New    : " + nLaunchTB.ToString());

                    // Default when no launch date exists for a non-fresh install, which gives an
                    // expired trial.
                    dtCurr = DateTime.Parse(m_strOldDate);

                    if (settings.Values.ContainsKey(sKeyAssociated))
                    {
                        string sValue = Convert.ToString(settings.Values[sKeyAssociated]);
                        Log("Found in roaming data : " + sValue);

                        string sEDateKey = CalcEDateKey();
                        if (settings.Values.ContainsKey(sEDateKey))
                        {
                            // The launch date is trusted only if the stored EDate equals the
                            // packed form of that same date; otherwise the fallback date replaces
                            // it.
                            if (Convert.ToString(settings.Values[sEDateKey]) == ProfileValue.Pack(sValue, sEDateKey))
                            {
                                Log("整合日付です.");
                            }
                            else
                            {
                                Log("外れ日付です.");
                                sValue = m_strOldDate;
                            }
                        }
                        else
                        {
                            Log("不整合日付です.");
                            sValue = m_strOldDate;
                        }

                        dtCurr = DateTime.Parse(sValue);
                    }
                    else if (m_uiPrvVersion == 0)
                    {
                        // First run (previous data version 0) with no launch date: today is
                        // recorded as the launch date together with its packed EDate, and
                        // DataChanged is signalled.
                        dtCurr = DateTime.Today;
                        string strCurr = dtCurr.ToString();
                        Log("No UserKey found. Setting " + strCurr);
                        settings.Values[sKeyAssociated] = strCurr;
                        string sEdKey = CalcEDateKey();
                        settings.Values[sEdKey] = ProfileValue.Pack(strCurr, sEdKey);
                        ApplicationData.Current.SignalDataChanged();
                    }
                    else
                    {
                        Log("No UserKey found.");
                    }

                    Log("Install date: " + dtCurr.ToLongDateString());
                    // Example: a launch date 10 days ago gives an expiry 21 days from today, so
                    // span.Days is 21 and 21 is returned.
                    DateTime dtExpire = dtCurr.AddDays(LicRTrialMax);
                    Log("Expire date : " + dtExpire.ToLongDateString());
                    DateTime dtToday = DateTime.Today;
                    TimeSpan span = dtExpire - dtToday;
                    Log("Rest days   : " + span.Days.ToString());
                    // A launch date today gives 31. An expiry today or in the past gives 0 or
                    // less, which is rejected, so the edition stays 101.
                    if (span.Days > 0 && span.Days <= LicRTrialMax)
                    {
                        nEdition = span.Days;
                    }

                }
                catch (Exception ex)
                {
                    LogUsr("CheckRDT: Caught Exception: " + ex.Message);
                    Log(ex.ToString());
                }
            }
            else
            {
                LogUsr("SaveESR: NoCheckLC.");
            }
            return nEdition;
        }

        /// <summary>
        /// Compares the lowercased account name with two fixed names; a match turns on the flag
        /// passed to the logs and the roaming-data dump.
        /// </summary>
        public bool IsLorretraUser()
        {
            string sName = Environment.UserName.ToLower();
            return (sName == "devuser" || sName == "testuser");
        }
    }
}
