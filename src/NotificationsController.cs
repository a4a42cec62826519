/*
 * Schedules and handles the game's local notifications through the VoxelBusters NativePlugins
 * notification service. On Start it joins DataManager.DataObjects, listens for the app being
 * launched from a local notification, registers alert, badge and sound types unless the stored
 * preference turned them off, and clears all pending and shown notifications. When SaveData runs
 * with notifications active, it replaces any pending notifications with a daily reminder and
 * stores the scheduled ids in PlayerPrefs. Opening a notification parses its type from the "data"
 * entry of its user info, tops up the warehouse for the warehouse-full type and logs a
 * GameAnalytics design event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Global;
using GameAnalyticsSDK;

public class NotificationsController : MonoBehaviour, IData

{

    /// <summary>
    /// Member names are stored as strings under the "data" key of each notification and parsed back
    /// in HandleOpenedNotification, so renaming one breaks opening notifications already scheduled.
    /// </summary>
    private enum NOTIFICATION_TYPE
    {
        ID_WAREHOUSE_FULL,
        ID_GOLD_BOOST,
        ID_4_HOURS,
        ID_HALLOWEEN
    };

    string idWarehouse = string.Empty;
    string id4hours = string.Empty;
    string idGoldBoost = string.Empty;
    string idHalloween = string.Empty;


    private void Start()
    {
        DataManager.DataObjects.Add(this);
        NotificationService.DidLaunchWithLocalNotificationEvent += HandleOpenedNotification;

        // A missing key counts as enabled; a stored zero skips registration, any other value
        // registers.
        if (PlayerPrefs.HasKey(GlobalConstants.NOTIFICATIONS))
        {
            if (System.Convert.ToBoolean(PlayerPrefs.GetInt(GlobalConstants.NOTIFICATIONS)))
            {
                NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Badge | NotificationType.Sound |
                NotificationType.Alert);
            }
        }
        else
        {
            NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Badge | NotificationType.Sound |
                NotificationType.Alert);
        }


        //Esta línea es necesaria para cancelar la notificación del almacén
        NPBinding.NotificationService.CancelAllLocalNotification();
        NPBinding.NotificationService.ClearNotifications();
    }

    private void Set4HoursNotification()
    {

        IDictionary notificationData = new Dictionary<string, string>();
        notificationData["data"] = NOTIFICATION_TYPE.ID_4_HOURS.ToString();

        CrossPlatformNotification.iOSSpecificProperties iOSProps = new CrossPlatformNotification.iOSSpecificProperties();
        iOSProps.HasAction = true;
        iOSProps.AlertAction = LM.GetText(GlobalConstants.T_POPUP, 24);

        CrossPlatformNotification.AndroidSpecificProperties androidProps = new CrossPlatformNotification.AndroidSpecificProperties();
        androidProps.ContentTitle = "Clicker Pirates";
        androidProps.TickerText = LM.GetText(GlobalConstants.T_POPUP, 24);
        androidProps.LargeIcon = "ic_onesignal_large_icon_default.png";
        androidProps.Tag = NOTIFICATION_TYPE.ID_4_HOURS.ToString();

        var notification = new CrossPlatformNotification();
        notification.AlertBody = LM.GetText(GlobalConstants.T_POPUP, 24);
        // Fires six hours after scheduling and then repeats every day.
        notification.FireDate = System.DateTime.Now.AddHours(6);
        notification.RepeatInterval = eNotificationRepeatInterval.DAY;
        notification.UserInfo = notificationData;
        notification.SoundName = "Notification.mp3";
        notification.iOSProperties = iOSProps;
        notification.AndroidProperties = androidProps;

        // The returned id is kept so SaveData can write it to PlayerPrefs.
        id4hours = NPBinding.NotificationService.ScheduleLocalNotification(notification);
    }

    private void SetGoldBoostNotification()
    {
        IDictionary notificationData = new Dictionary<string, string>();
        notificationData["data"] = NOTIFICATION_TYPE.ID_GOLD_BOOST.ToString();

        CrossPlatformNotification.iOSSpecificProperties iOSProps = new CrossPlatformNotification.iOSSpecificProperties();
        iOSProps.HasAction = true;
        iOSProps.AlertAction = LM.GetText(GlobalConstants.T_POPUP, 25);

        CrossPlatformNotification.AndroidSpecificProperties androidProps = new CrossPlatformNotification.AndroidSpecificProperties();
        androidProps.ContentTitle = "Clicker Pirates";
        androidProps.TickerText = LM.GetText(GlobalConstants.T_POPUP, 25);
        androidProps.LargeIcon = "ic_onesignal_large_icon_default.png";
        androidProps.Tag = NOTIFICATION_TYPE.ID_GOLD_BOOST.ToString();

        var notification = new CrossPlatformNotification();
        notification.AlertBody = LM.GetText(GlobalConstants.T_POPUP, 25);
        // Negative time left is clamped to zero, so the alert fires twenty minutes after the video
        // is available; for example 300 seconds left gives 300 + 1200 = 1500 seconds.
        float timeLeft = GoldVideo.GetTimeLeftToEnableVideo() < 0 ? 0 : GoldVideo.GetTimeLeftToEnableVideo();
        double secondsToAdd = timeLeft + 20 * 60;
        notification.FireDate = System.DateTime.Now.AddSeconds(secondsToAdd);
        notification.RepeatInterval = eNotificationRepeatInterval.NONE;
        notification.UserInfo = notificationData;
        notification.SoundName = "Notification.mp3";
        notification.iOSProperties = iOSProps;
        notification.AndroidProperties = androidProps;

        idGoldBoost = NPBinding.NotificationService.ScheduleLocalNotification(notification);        
    }

    private void HandleOpenedNotification(VoxelBusters.NativePlugins.CrossPlatformNotification notification)
    {
        if (notification != null)
        {
            // Enum.Parse throws if the stored value is not a member name of NOTIFICATION_TYPE.
            NOTIFICATION_TYPE type = (NOTIFICATION_TYPE)System.Enum.Parse(typeof(NOTIFICATION_TYPE), notification.UserInfo["data"].ToString());
            if (type == NOTIFICATION_TYPE.ID_WAREHOUSE_FULL)
            {
                AddBoxesToWarehouse();
            }
            GameAnalytics.NewDesignEvent("Notification:" + type);
            NPBinding.NotificationService.ClearNotifications();
        }
    }

    void AddBoxesToWarehouse()
    {
        // Removing itself from OnWarehouseReadyEvent first means that, as that event's handler, it
        // runs only once.
        Warehouse.OnWarehouseReadyEvent -= AddBoxesToWarehouse;
        // Tops the warehouse up to five boxes: with 2 boxes, 3 are added; with five or more, the
        // loop does not run.
        int toAdd = 5 - Warehouse.currentBoxes;
        for (int i = 0; i < toAdd; i++)
        {
            Warehouse.AddBox();
        }
    }

    public void SaveData()
    {
        if (BackEndManager.areNotificationsActive)
        {
            // Cancelling first keeps repeated saves from stacking copies of the daily reminder.
            NPBinding.NotificationService.CancelAllLocalNotification();
            Set4HoursNotification();

            PlayerPrefs.SetString("8hours", id4hours);
            // idGoldBoost is written as it stands and stays empty unless SetGoldBoostNotification
            // has assigned it.
            PlayerPrefs.SetString("goldboost", idGoldBoost);
        }
    }

    public void LoadData()
    {
    }

    private void OnDestroy()
    {
        // Both handlers are removed so the static events hold no reference to this destroyed
        // component.
        Warehouse.OnWarehouseReadyEvent -= AddBoxesToWarehouse;
        NotificationService.DidLaunchWithLocalNotificationEvent -= HandleOpenedNotification;
    }
}
