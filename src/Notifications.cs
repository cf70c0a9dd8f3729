/*
 * Schedules local notifications with localized text and keeps a registry of them in the generic
 * config under "NotificationsRegistry::". The registry holds pipe-separated JSON entries with id,
 * title and raise time. SetNotificationDirect localizes the text, decides on sound, clamps the
 * delay and hands off to ScheduleLocalNotification, which appends a registry entry and schedules
 * the platform notification. ResetNotifications reads and empties the registry, logs entries whose
 * raise time has passed, then cancels every scheduled notification.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class Notifications
{
  class StoredNotificationEntry
  {
    public int id;
    public string title;
    public long notificationRaiseTime;
  }

  public static void SetNotificationDirect(int notificationUniqueId, float secondsToNotify, string textTitleKey, string textMessageKey, bool bRepeating = false, long repeatIntervalMs = 0)
  {
    // Delays of one second or less schedule nothing. Fractions are truncated, so 10.7 becomes 10.
    if (secondsToNotify > 1f)
    {
      int seconds = (int)secondsToNotify;
      string textTitle = Localize.Text(textTitleKey);
      string textMessage = Localize.Text(textMessageKey);
      // Sound is decided before clamping, so for 10 seconds it is judged at now plus 10 s, while
      // the notification is set for 30 s.
      bool uSound = CanUseSound(seconds);

      ClampTimeout(ref seconds);

      ALNOMEX.Log.InlineFormat("Notifications", "NotifyData::Schedule {0}-{1}; timeout={2}; bUseSound={3}; repeating={4}; repeatInterval={5}",
        textTitle, textMessage, seconds, uSound, bRepeating, repeatIntervalMs);

      ScheduleLocalNotification(notificationUniqueId, textTitle, textMessage, seconds, uSound, bRepeating, repeatIntervalMs);
    }
  }

  static void ClampTimeout(ref int seconds)
  {
    if (seconds < 30)
      seconds = 30;
  }

  /// <summary>
  /// Notifications must not sent from 22 - 9, so change use to be false
  /// </summary>
  static bool CanUseSound(int Timeout)
  {
    bool bUseSound = false;

    DateTime raiseTime = DateTime.Now.AddSeconds(Timeout);
    // The raise hour must be from 9 up to 21 inclusive; for example, a delay of 3600 s at 21:30
    // gives 22:30 and no sound.
    bUseSound = raiseTime.Hour >= 9 && raiseTime.Hour < 22;

    return bUseSound;
  }

  public static void ResetNotifications()
  {
    using (var track = ALNOMEX.Log.Enter("NotificationsTrack0"))
    {
      track.AppendLine("ResetNotifications");

      string rawData = SceneControl.Instance.genericConfig["NotificationsRegistry::", string.Empty];

      //restore all registry tuples to objects
      string[] parts = rawData.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
      List<StoredNotificationEntry> objParts = new List<StoredNotificationEntry>();
      foreach (string entryJson in parts)
      {
        var data = JsonMapper.ToObject<StoredNotificationEntry>(entryJson);
        objParts.Add(data);
      }

      //clean up state registry
      SceneControl.Instance.genericConfig["NotificationsRegistry::"] = string.Empty;

      track.AppendFormatLine("total sceduled={0}", parts.Length);
      List<string> idsFired = new List<string>();
      DateTime tNow = DateTime.Now;
      foreach (StoredNotificationEntry entry in objParts)
      {
        // FromBinary reverses the ToBinary value written at scheduling time.
        DateTime tRaiseTime = DateTime.FromBinary(entry.notificationRaiseTime);
        if (tRaiseTime < tNow)
        {
          track.AppendFormatLine("\t fired={0}:{1}", entry.id, entry.title);
          idsFired.Add(entry.id.ToString());
        }
      }
    }

    // Cancellation runs after the registry is cleared and covers all notifications, fired or not.
    CancelLocalNotificationsAll();
  }

  static void ScheduleLocalNotification(int idNotify, string title, string message, int seconds, bool bUseSound = true, bool bRepeating = false, long repeatIntervalMs = 0)
  {
    string rawData = SceneControl.Instance.genericConfig["NotificationsRegistry::", string.Empty];
    // This split keeps empty fields, so an empty registry becomes one empty part and the joined
    // value starts with "|". ResetNotifications drops such parts with RemoveEmptyEntries.
    string[] parts = rawData.Split('|');

    //create entry for json
    Notifications.StoredNotificationEntry entry = new Notifications.StoredNotificationEntry();
    entry.id = idNotify;
    entry.title = title;
    entry.notificationRaiseTime = DateTime.Now.AddSeconds(seconds).ToBinary();
    string storedJson = JsonMapper.ToJson(entry);

    //update raw config value and store it
    List<string> _parts = new List<string>(parts);
    _parts.Add(storedJson);
    SceneControl.Instance.genericConfig["NotificationsRegistry::"] = string.Join("|", _parts.ToArray());

    LocalNotification ln = new LocalNotification(idNotify, message);
    ln.Title = title;
    ln.When = DateTime.Now.AddSeconds(seconds);
    ln.UseSound = bUseSound;
    ln.Repeating = bRepeating;
    // Integer division drops partial seconds, so 1500 ms becomes 1 s.
    ln.RepeatingIntervalSeconds = (int)(repeatIntervalMs / 1000);
    ln.Shedule();
  }

  static void CancelLocalNotificationExplicit(int idNotification)
  {
    ALNOMEX.Log.Inline("Notifications", "CancelLocalNotificationExplicit(); idNotification:" + idNotification.ToString());

    LocalNotification.Unshedule(idNotification);
  }

  static void CancelLocalNotificationsAll()
  {
    ALNOMEX.Log.Inline("Notifications", "CancelLocalNotificationsAll()");

    LocalNotification.UnsheduleAll();
  }
}
