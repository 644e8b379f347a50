/*
 * Runs StoreAcc1607 commands against the in-process Store and app-data classes, whose static state
 * each test sets first, and asserts the result codes for the trial countdown, launch-date signing,
 * full-edition detection, purchases, old Windows versions and logging. Parallel runs are off for
 * the assembly because that state is process-wide.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TuneBrowserCS;
using Windows.Services.Store;
using Windows.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TBLicHelperW.Tests
{
    // The Store and app-data stand-ins keep process-wide state: each test starts from a Store that
    // sells nothing and an empty app-data store.
    public class StoreAcc1607Tests
    {
        const string FullEdition = "9NBLGGH42K9C";
        /// <summary>
        /// The prefix for roaming keys, made from the machine name and the user name.
        /// </summary>
        static readonly string Base = Environment.MachineName + "." + Environment.UserName;
        static readonly string LaunchDateKey = Base + ".LaunchDate";
        static readonly string EDateKey = Base + ".TB.EDate";
        static ApplicationDataContainerSettings Values { get { return ApplicationData.Current.RoamingSettings.Values; } }

        /// <summary>
        /// xUnit builds a new instance per test, so this runs before each one; Clear also deletes
        /// the file, so no earlier value reloads.
        /// </summary>
        public StoreAcc1607Tests()
        {
            StoreContext.Reset();
            ApplicationData.Current.Clear();
        }

        // As MainWindow joins them: NewCommand, the command's work, then the packed exit code.
        static int Run(int os, string command, int index = 0, string logBase = "")
        {
            var acc = new StoreAcc1607();
            acc.NewCommand(os, command, index, logBase);
            int result = acc.ProcCommand();
            acc.EndLog();
            // The result must come back unchanged from the upper 16 bits of the packed code.
            Assert.Equal(result, MakeReturn.PackDemmand(result) >> 16);
            return result;
        }

        /// <summary>
        /// Sets the data version and a launch date daysBack days ago; null leaves EDate unsigned,
        /// "" signs that same date and other text signs a different one.
        /// </summary>
        static void StoreLaunchDate(uint version, int daysBack, string signedValue)
        {
            ApplicationData.Current.SetVersionAsync(version, r => { }).Wait();
            string date = DateTime.Today.AddDays(-daysBack).ToString();
            Values[LaunchDateKey] = date;
            if (signedValue != null)
            {
                Values[EDateKey] = ProfileValue.Pack(signedValue == "" ? date : signedValue, EDateKey);
            }
        }

        [Fact]
        public void QueryOnFreshInstallStartsTheTrial()
        {
            StoreContext.Catalogue.Add(FullEdition);
            Assert.Equal(31, Run(10, "Query"));
            Assert.Equal(31, Run(10, "Query"));
            // Both queries answer 31, and LaunchTB is stored as "2".
            Assert.Equal("2", Values[Base + ".LaunchTB"]);
        }

        /// <summary>
        /// From 31 the result drops by one a day: ten days back gives 21, while forty days back or
        /// a signature over another date gives 101.
        /// </summary>
        [Theory]
        [InlineData(10, "", 21)]
        [InlineData(40, "", 101)]
        [InlineData(10, "2001/01/01 0:00:00", 101)]
        public void QueryCountsDownFromTheSignedLaunchDate(int daysBack, string signedValue, int expected)
        {
            StoreContext.Catalogue.Add(FullEdition);
            StoreLaunchDate(2, daysBack, signedValue);
            Assert.Equal(expected, Run(10, "Query"));
        }

        [Fact]
        public void UpgradeSignsTheExistingLaunchDate()
        {
            StoreContext.Catalogue.Add(FullEdition);
            StoreLaunchDate(1, 5, null);
            // Five days old gives 26; the query raises the version to 2 and signs the stored date.
            Assert.Equal(26, Run(10, "Query"));
            Assert.Equal(2u, ApplicationData.Current.Version);
            Assert.Equal(ProfileValue.Pack(Values[LaunchDateKey].ToString(), EDateKey), Values[EDateKey]);
        }

        [Fact]
        public void QueryAnswersFullEditionFromTheStoreThenFromRoamingData()
        {
            StoreContext.Catalogue.Add(FullEdition);
            StoreContext.Owned.Add(FullEdition);
            Assert.Equal(100, Run(10, "Query"));
            StoreContext.Owned.Clear();
            // With ownership cleared, the full edition is still reported from roaming data.
            Assert.Equal(100, Run(10, "Query"));
        }

        [Fact]
        public void QueryReportsAStoreWithoutProductsOrWithAnError()
        {
            // An empty catalogue gives 253; a Store error gives the low 16 bits of its HRESULT.
            Assert.Equal(253, Run(10, "Query"));
            StoreContext.Error = new COMException("no Store account", unchecked((int)0x803F6107));
            Assert.Equal(0x6107, Run(10, "Query"));
        }

        [Theory]
        [InlineData("Query", 102)]
        [InlineData("Purchase", 254)]
        public void BelowWindows10NoStoreOrAppDataIsTouched(string command, int expected)
        {
            StoreContext.Catalogue.Add(FullEdition);
            // OS version 6 gives 102 or 254 and leaves version 0 and no settings.
            Assert.Equal(expected, Run(6, command));
            Assert.Equal(0u, ApplicationData.Current.Version);
            Assert.Equal(0, Values.Count);
        }

        [Fact]
        public void UnpaidPurchaseKeepsTheTrial()
        {
            StoreContext.Catalogue.Add(FullEdition);
            Assert.Equal(31, Run(10, "Query"));
            // NotPurchased gives 2, and the countdown stays at 31.
            Assert.Equal(2, Run(10, "Purchase"));
            Assert.Equal(31, Run(10, "Query"));
        }

        [Fact]
        public void SucceededPurchaseSavesTheFullEdition()
        {
            StoreContext.Catalogue.Add(FullEdition);
            StoreContext.PurchaseAnswer = StorePurchaseStatus.Succeeded;
            Assert.Equal(0, Run(10, "Purchase"));
            // Results follow StorePurchaseStatus: Succeeded gives 0, then AlreadyPurchased gives 1
            // once the id is owned.
            Assert.Equal(1, Run(10, "Purchase"));
            StoreContext.Owned.Clear();
            Assert.Equal(100, Run(10, "Query"));
        }

        [Fact]
        public void PurchaseOfAnIndexOutOfRangeAsksNoStore()
        {
            Assert.Equal(-1, Run(10, "Purchase", 2));
        }

        [Fact]
        public void FeedbackHubAnswersZero()
        {
            Assert.Equal(0, Run(10, "FeedbackHub"));
        }

        [Fact]
        public void QueryWithALogBaseWritesFreshLogFiles()
        {
            // A unique base keeps older files out; NewCommand appearing once after two runs shows
            // each run rewrites its log.
            string logBase = Path.Combine(Path.GetTempPath(), "TBLicHelperW.Tests." + Guid.NewGuid().ToString("N"));
            Run(10, "Query", 0, logBase);
            Run(10, "Query", 0, logBase);
            Assert.True(File.Exists(logBase + ".CS.Query0.EZLog.log"));
            string userLog = File.ReadAllText(logBase + ".CS.Query0.User.log");
            Assert.Contains("ProcCommand", userLog);
            Assert.Single(userLog.Split('\n'), l => l.EndsWith("NewCommand"));
        }
    }
}
