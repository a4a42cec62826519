// Stand-in for VoxelBusters Native Plugins: network state from StandIn.Device, a store that never takes
// payment (unless a test sets Billing.paid), and local notifications kept in a list.
using System;
using System.Collections;
using System.Collections.Generic;

// Used without `using VoxelBusters.NativePlugins;` (OptionsController.cs), so it is global.
public static class NPBinding
{
    static readonly VoxelBusters.NativePlugins.Billing billing = new VoxelBusters.NativePlugins.Billing();
    static readonly VoxelBusters.NativePlugins.NetworkConnectivity network = new VoxelBusters.NativePlugins.NetworkConnectivity();
    static readonly VoxelBusters.NativePlugins.NotificationService notifications = new VoxelBusters.NativePlugins.NotificationService();
    public static VoxelBusters.NativePlugins.Billing Billing => billing;
    public static VoxelBusters.NativePlugins.NetworkConnectivity NetworkConnectivity => network;
    public static VoxelBusters.NativePlugins.NotificationService NotificationService => notifications;
}

namespace VoxelBusters.NativePlugins
{
    public static class NPSettings
    {
        static readonly BillingSettings billing = new BillingSettings();
        public static BillingSettings Billing => billing;
    }

    // The store products: the catalog's real-money items (gems class and the starter pack), prices in USD
    // as the catalog's RM prices (cents) give them.
    public class BillingSettings
    {
        public BillingProduct[] Products { get; } =
        {
            new BillingProduct("starter_pack", 1.99f),
            new BillingProduct("4300_gems_pack", 4.99f),
            new BillingProduct("7200_gems_pack", 7.99f),
            new BillingProduct("14500_gems_pack", 14.99f),
            new BillingProduct("29000_gems_pack", 29.99f),
            new BillingProduct("72500_gems_pack", 69.99f),
            new BillingProduct("145000_gems_pack", 129.99f),
        };
    }

    public class BillingProduct
    {
        internal BillingProduct(string id, float price)
        {
            ProductIdentifier = id;
            Price = price;
            // Currency and localized price are fixed to US dollars here; the plugin takes both
            // from the store, which gives them for the player's region.
            CurrencyCode = "USD";
            LocalizedPrice = "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
        public string ProductIdentifier { get; }
        public string LocalizedPrice { get; }
        public float Price { get; }
        public string CurrencyCode { get; }
    }

    public class BillingTransaction
    {
        public string Error { get; internal set; }
        public string RawPurchaseData { get; internal set; }
        public string TransactionReceipt { get; internal set; }
    }

    public class Billing
    {
        /// Set only by a test's own call: purchases then succeed. Otherwise every purchase answers unpaid.
        public static bool paid;
        static int orders;

        public delegate void RequestForBillingProductsCompletion(BillingProduct[] products, string error);
        public delegate void BuyProductCompletion(BillingTransaction transaction);
        public static event RequestForBillingProductsCompletion DidFinishRequestForBillingProductsEvent;
        public static event BuyProductCompletion DidFinishProductPurchaseEvent;

        public void RequestForBillingProducts(BillingProduct[] products)
        {
            StandIn.Frames.Later(() =>
            {
                if (StandIn.Device.Online) DidFinishRequestForBillingProductsEvent?.Invoke(products, null);
                else DidFinishRequestForBillingProductsEvent?.Invoke(null, "The store cannot be reached");
            });
        }

        public void BuyProduct(BillingProduct product)
        {
            var t = new BillingTransaction();
            if (product == null) t.Error = "Unknown product";
            else if (!paid) t.Error = "Payment not completed";
            else
            {
                string order = "local-order-" + ++orders;
                t.RawPurchaseData = "{\"orderId\":\"" + order + "\",\"productId\":\"" + product.ProductIdentifier + "\"}";
                t.TransactionReceipt = order;
            }
            StandIn.Frames.Later(() => DidFinishProductPurchaseEvent?.Invoke(t));
        }

        public BillingProduct GetStoreProduct(string productIdentifier)
            => Array.Find(NPSettings.Billing.Products, p => p.ProductIdentifier == productIdentifier);
    }

    public class NetworkConnectivity
    {
        public delegate void NetworkConnectivityChanged(bool isConnected);
        public static event NetworkConnectivityChanged NetworkConnectivityChangedEvent;

        // Reports the device's state on a later frame, and again on a later frame after each change.
        public void Initialise()
        {
            StandIn.Device.OnlineChanged -= Changed;
            StandIn.Device.OnlineChanged += Changed;
            Changed(StandIn.Device.Online);
        }

        static void Changed(bool online) { StandIn.Frames.Later(() => NetworkConnectivityChangedEvent?.Invoke(online)); }
    }

    [Flags] public enum NotificationType { Badge = 1, Sound = 2, Alert = 4 }
    public enum eNotificationRepeatInterval { NONE, DAY }

    public class NotificationService
    {
        int ids;
        public NotificationType RegisteredTypes { get; private set; }
        /// The scheduled local notifications by id.
        public readonly Dictionary<string, CrossPlatformNotification> Scheduled = new Dictionary<string, CrossPlatformNotification>();

        public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);
        public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;   // the app is never launched from a notification here
        public void RegisterNotificationTypes(NotificationType types) { RegisteredTypes = types; }
        public void CancelAllLocalNotification() { Scheduled.Clear(); }
        public void ClearNotifications() { }   // removes delivered ones from the tray; none are delivered here
        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            string id = "notification-" + ++ids;
            Scheduled[id] = notification;
            return id;
        }
    }

    public class CrossPlatformNotification
    {
        public string AlertBody { get; set; }
        public DateTime FireDate { get; set; }
        public eNotificationRepeatInterval RepeatInterval { get; set; }
        public IDictionary UserInfo { get; set; }
        public string SoundName { get; set; }
        public iOSSpecificProperties iOSProperties { get; set; }
        public AndroidSpecificProperties AndroidProperties { get; set; }
        public class iOSSpecificProperties { public bool HasAction { get; set; } public string AlertAction { get; set; } }
        public class AndroidSpecificProperties { public string ContentTitle { get; set; } public string TickerText { get; set; } public string LargeIcon { get; set; } public string Tag { get; set; } }
    }
}
namespace VoxelBusters.Utility { internal sealed class NamespaceAnchor { } }   // `using VoxelBusters.Utility;` only
