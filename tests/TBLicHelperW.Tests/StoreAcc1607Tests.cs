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

        public StoreAcc1607Tests()
        {
            StoreContext.Reset();
            ApplicationData.Current.Clear();
        }

        static int Run(int os, string command, int index = 0, string logBase = "")
        {
            var acc = new StoreAcc1607();
            acc.NewCommand(os, command, index, logBase);
            int result = acc.ProcCommand();
            acc.EndLog();
            return result;
        }

        [Fact]
        public void QueryOnFreshInstallStartsTheTrial()
        {
            StoreContext.Catalogue.Add(FullEdition);
            Assert.Equal(31, Run(10, "Query"));
        }
    }
}
