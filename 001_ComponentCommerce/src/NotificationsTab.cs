/*
 * Shows the notifications tab and polls for notifications while it is hidden. On show it clears
 * the list, fetches all notifications, sends a read call for each one and stops polling. On hide
 * it clears the unread icon and starts a coroutine under a fixed name that fetches once per
 * minute. Every fetch updates the unread icon, but the list and error popups change only while the
 * tab is visible.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Component_Commerce
{
    public class NotificationsTab : HomeController.HomeTab<NotificationsTab.TabSubPanelState>
    {
        /// <summary>
        /// Seconds between background fetches.
        /// </summary>
        private const float IntervalToCallNotification = 60f;
        /// <summary>
        /// Key in CoroutineManager, used both to restart the loop and to stop it.
        /// </summary>
        private const string NotificationCoroutine = "AutomaticNotificationRequests";


        public enum TabSubPanelState : int
        {
            DEFAULT = 0,
        }

        [SerializeField] private GameObject emptyNotifications;
        [SerializeField] private NotificationItem itemPrototype;
        [SerializeField] private StudioScrollController scrollController;

        public override string TabId { get { return "Notifications"; } }

        public override void Initialize()
        {
            base.Initialize();
            // The prototype stays hidden; each list entry points at it through ItemReference, and
            // NotificationItem.SetData activates the shown rows.
            itemPrototype.gameObject.SetActive(false);
        }

        public override void OnDidHide()
        {
            base.OnDidHide();
            // Cleared on hide because showing the tab has already sent read calls for the fetched
            // notifications.
            Commerce.Instance.HomeController.UpdateUnreadMessagesIcon(false);
            StartOrStopNotificationsRequests(true);
        }

        public override void OnWillShow()
        {
            base.OnWillShow();

            scrollController.ResetPosition();
            
            // An empty list first shows the empty panel until the response arrives.
            SetSource(new List<NotificationData>());
            TryUpdateNotifications(GetDefaultNotificationParameters(), (listNotifications =>
            {
                // This overrides the icon state TryUpdateNotifications just set from the Unread
                // flags.
                Commerce.Instance.HomeController.UpdateUnreadMessagesIcon(false);
                listNotifications.ForEach(notification =>
                {
                    // One request per notification, and the result is ignored.
                    Commerce.Instance.Session.TryReadNotifications(notification.Id, statusSuccess => { });
                });
            }));
            // Polling is stopped while visible; the show fetch above replaces it.
            StartOrStopNotificationsRequests(false);
        }

        public void StartOrStopNotificationsRequests(bool enable)
        {
            if (enable)
            {
                CoroutineManager.Instance.Run(NotificationCoroutine, AutomaticNotificationRequests());
            }
            else
            {
                CoroutineManager.Instance.Stop(NotificationCoroutine);
            }
        }

        private IEnumerator AutomaticNotificationRequests()
        {
            // Fetches once, waits the interval, then starts a fresh copy of itself under the same
            // name instead of looping.
            TryUpdateNotifications(GetDefaultNotificationParameters(), null);
            yield return new WaitForSeconds(IntervalToCallNotification);
            CoroutineManager.Instance.Run(NotificationCoroutine, AutomaticNotificationRequests());
        }

        private NotificationParameters GetDefaultNotificationParameters()
        {
            return new NotificationParameters
            {
                NotificationState = NotificationState.All
            };
    }

        // ----==== Specific Methods ====----- //

        private void SetSource(IEnumerable<NotificationData> notifications)
        {
            scrollController.Clear();

            // Null or an empty sequence shows the empty panel and leaves the list cleared.
            var hasNotification = notifications != null && notifications.Count() > 0;

            emptyNotifications.SetActive(!hasNotification);

            if (!hasNotification)
                return;

            // Ascending elapsed time puts the newest first; an item with elapsed 5 comes before
            // one with elapsed 120.
            var notificationList = notifications.OrderBy(a => a.ElapsedTimeSinceAdded).ToList();

            for (int i = 0; i < notificationList.Count(); i++)
            {
                notificationList[i].ItemReference = itemPrototype;
            }

            scrollController.Load(notificationList.Cast<ScrollObjectData>().ToList(), true, true);
        }

        private void TryUpdateNotifications(NotificationParameters notificationParameters, System.Action<List<NotificationData>> finishCallback)
        {
            // Captured at call time, so waiting is cleared only if this call set it, even if
            // visibility changes before the response.
            var waitingShown = isVisible;
            if (waitingShown)
            {
                Commerce.Instance.Waiting = true;
            }

            Commerce.Instance.Session.TryUpdateNotifications(Commerce.Instance.Session.User.email, notificationParameters,
                (success, listNotifications) =>
                {
                    if (waitingShown)
                    {
                        Commerce.Instance.Waiting = false;
                    }

                    if (success)
                    {
                        // The icon is updated whether or not the tab is visible, which lets
                        // background polling refresh it; null entries are skipped.
                        Commerce.Instance.HomeController.UpdateUnreadMessagesIcon(listNotifications.Any((notification) => notification != null && notification.Unread));
                        // Visibility is checked again when the response arrives, so a fetch
                        // started while hidden does not fill the list.
                        if (isVisible)
                        {
                            SetSource(listNotifications);
                            if (finishCallback != null) finishCallback(listNotifications);
                        }
                    }
                    else
                    {
                        if (isVisible)
                        {
                            Commerce.Instance.ShowPopupNetworkProblem(null);
                            // When visible, a failure shows the network popup and empties the
                            // list.
                            SetSource(null);
                        }
                    }
                });
        }
    }
}
