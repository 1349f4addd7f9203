/*
 * Shows one notification row in a scroll list. SetData fills the message, relative time and unread
 * marker, then records the row height back on the data. ButtonSelect raises OnSelected with that
 * data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class NotificationItem : ScrollObject
    {
        public event Action<NotificationData> OnSelected;

        [SerializeField] private Text messageLabel;
        [SerializeField] private Text timeLabel;

        [SerializeField] private GameObject unreadMessage;

        [SerializeField] public RectTransform MessageRectTransform;
        [SerializeField] public RectTransform TimeRectTransform;
        [SerializeField] public RectOffset TextBuffer;

        private NotificationData notification;

        public void ButtonSelect()
        {
            // Nothing is raised before SetData has assigned a notification.
            if (notification != null)
            {
                if (OnSelected != null) OnSelected(notification);
            }
        }

        public override void SetData(ScrollObjectData data)
        {
            gameObject.SetActive(true);
            // Throws InvalidCastException if the scroll data is not a NotificationData.
            notification = (NotificationData)data;

            messageLabel.text = notification.Message;
            timeLabel.text = DateTimeHelper.ToRelativeDateShorter(notification.ElapsedTimeSinceAdded);
            unreadMessage.SetActive(notification.Unread);

            // Height is the two rects' current heights plus the buffer; for example 40 + 20 + 5 +
            // 5 gives 70.
            notification.ElementHeight = 
                MessageRectTransform.rect.height + 
                TimeRectTransform.rect.height + 
                TextBuffer.top + 
                TextBuffer.bottom;
        }
    }
}
