/*
 * Builds Model instances filled with random user, payment and sales data, or one read from a
 * bundled JSON resource, without any web request. Values come from UnityEngine.Random, so counts
 * and amounts differ on every call.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Component_Commerce
{
	public static class Mock
	{
		/// <summary>
		/// Shared across all calls, so content ids keep rising for the life of the process,
		/// starting at 0.
		/// </summary>
		private static int contentId = 0;

		public static Content AcceptRequest(Model model, Request request, ContentState state)
		{
			var content = new Content();
			content.Id = contentId++;
			content.Name = request.ContentName;
			content.artist = request.MusicDirector;
			content.State = state;
			return content;
		}

		public static Model Model(string email)
		{
			var model = ScriptableObject.CreateInstance<Model>();
			MockUser(model, email);
			MockPayments(model);
			MockSales(model);
			return model;
		}

		/// <summary>
		/// Loads the TextAsset mock_success and expects status "success" before copying its data
		/// object onto the model. Any other status logs the message field, and any exception is
		/// logged. In both cases the model is returned as created.
		/// </summary>
		public static Model ModelFromResources()
		{
			var model = ScriptableObject.CreateInstance<Model>();

			try
			{
				var result = JsonMapper.ToObject(Resources.Load<TextAsset>("mock_success").text);
				if ((string)result["status"] == "success")
				{
					JsonUtility.FromJsonOverwrite(result["data"].ToJson(), model);
				}
				else
				{
					Debug.LogError((string)result["message"]);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}

			return model;
		}
		
		private static List<NotificationData> MockNotifications()
		{
			var notifications = new List<NotificationData>();
			var count = Random.Range(10, 15);
			var dateTime = DateTime.UtcNow;

			for (var i = 0; i < count; i++)
			{
				var message = "Your content has been approved. Good job! (Message #" + i + ")";
				notifications.Add(new NotificationData { Message = message, Unread = Random.value < 0.5f });
			}

			return notifications;
		}

		private static void MockPayments(Model model)
		{
			// Between 10 and 14 payments, since the int overload of Random.Range excludes its
			// maximum.
			var count = Random.Range(10, 15);
			var dateTime = DateTime.UtcNow;

			for (var i = 0; i < count; i++)
			{
				// The int and the formatted fraction are joined as text before parsing, e.g. 57
				// and 0.37 give "570.37", which parses to 570.37.
				var money = double.Parse(Random.Range(10, 200) + (Random.Range(0f, 100f) / 100f).ToString("0.00"));

				// Half the payments fall 0 to 2 days back and the others 10 to 999 days back, each
				// also shifted 0 to 22 hours.
				var datetime = dateTime.Subtract(new TimeSpan(
					Random.value < 0.5f ? Random.Range(0, 3) : Random.Range(10, 1000),
					Random.Range(0, 23), 0, 0));


				model.Payments.Add(new Payment
				{
					money = money,
					dateTime = datetime
				});
			}
		}

		private static List<Request> MockRequests()
		{
			var id = 0;
			return new List<Request>
			{
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Eagles", ContentName = "Hotel California" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Led Zepplin", ContentName = "Stairway to Heaven" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Wilbert Harrison", ContentName = "Kansas City" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Bobby Darin", ContentName = "Mack the Knife" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Fleetwoods", ContentName = "Mr Blue" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Guy Mitchell", ContentName = "Heartaches By the Number" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Fleetwoods", ContentName = "Come Softly To Me" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Frankie Avalon", ContentName = "Venus" },
				new Request { Id = id++, RequestsCounter = Random.Range(1, 200), MusicDirector = "Deep Purple", ContentName = "Smoke on the Water" }
			};
		}

		private static void MockSales(Model model)
		{
			var count = Random.Range(0, 30);

			for (var i = 0; i < count; i++)
			{
				var year = Random.Range(2012, 2017);
				// For the last year of the range, months stop at the current month; other years
				// use 1 to 12.
				var month = Random.Range(1, year == 2016 ? DateTime.Now.Month + 1 : 13);

				var demos = Random.Range(0, 50);
				var purchases = Random.Range(0, 50);
				// Demos earn 0.05 and purchases 0.50 each, e.g. 10 demos and 4 purchases give 0.5
				// + 2.0 = 2.5.
				var money = (demos * 0.05D) + (purchases * 0.50D);

				model.Sales.Add(new Sales
				{
					year = year,
					month = month,
					demos = demos,
					purchases = purchases,
					money = money
				});
			}
		}
		
		private static void MockUser(Model model, string email)
		{
			model.User.firstName = email.Substring(0, email.IndexOf("@"));
			model.User.email = email;
		}
	}
}
