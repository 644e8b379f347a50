// Stand-in for Windows.Services.Store, the Microsoft Store API, which exists only on Windows 10 and
// later and is not served as a package here. The Store is a billing service, so this stand-in is
// unpaid: it sells nothing and the user owns nothing until a test's own call says otherwise, and a
// purchase answers NotPurchased (AlreadyPurchased for an owned add-on).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Services.Store
{
    // The numbers are the real ones: the helper's exit code carries them.
    public enum StorePurchaseStatus
    {
        Succeeded = 0,
        AlreadyPurchased = 1,
        NotPurchased = 2,
        NetworkError = 3,
        ServerError = 4,
    }

    public class StoreProduct
    {
        public string StoreId { get; internal set; }
    }

    public class StoreLicense
    {
        public string SkuStoreId { get; internal set; }
        public bool IsActive { get; internal set; }
    }

    public class StoreProductQueryResult
    {
        public IReadOnlyDictionary<string, StoreProduct> Products { get; internal set; }
        public Exception ExtendedError { get; internal set; }
    }

    public class StoreAppLicense
    {
        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; internal set; }
    }

    public class StorePurchaseResult
    {
        public StorePurchaseStatus Status { get; internal set; }
        public Exception ExtendedError { get; internal set; }
    }

    // The real Store object answers the cast to IInitializeWithWindow through COM.
    public class StoreContext : TuneBrowserCS.IInitializeWithWindow
    {
        // The Store's state for this app and user, held in the process; set only by tests.
        internal static readonly List<string> Catalogue = new List<string>();
        internal static readonly List<string> Owned = new List<string>();
        internal static Exception Error;
        internal static StorePurchaseStatus? PurchaseAnswer;

        internal IntPtr OwnerWindow { get; private set; }

        public static StoreContext GetDefault()
        {
            return new StoreContext();
        }

        internal static void Reset()
        {
            Catalogue.Clear();
            Owned.Clear();
            Error = null;
            PurchaseAnswer = null;
        }

        public void Initialize(IntPtr hwnd)
        {
            OwnerWindow = hwnd;
        }

        public Task<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            var products = Catalogue.ToDictionary(id => id, id => new StoreProduct { StoreId = id });
            return Task.FromResult(new StoreProductQueryResult { Products = products, ExtendedError = Error });
        }

        public Task<StoreAppLicense> GetAppLicenseAsync()
        {
            var licenses = Owned.ToDictionary(id => id + "/0010", id => new StoreLicense { SkuStoreId = id + "/0010", IsActive = true });
            return Task.FromResult(new StoreAppLicense { AddOnLicenses = licenses });
        }

        public Task<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            StorePurchaseStatus status = Owned.Contains(storeId) ? StorePurchaseStatus.AlreadyPurchased
                : PurchaseAnswer ?? StorePurchaseStatus.NotPurchased;
            if (status == StorePurchaseStatus.Succeeded)
            {
                Owned.Add(storeId);
            }
            return Task.FromResult(new StorePurchaseResult { Status = status, ExtendedError = Error });
        }
    }
}
