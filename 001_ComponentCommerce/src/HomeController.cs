/*
 * Home screen of the app. It is a tab controller keyed by string ids that shows one tab at a time,
 * with a navigator bar that highlights the current tab and reports clicks. Clicks go through
 * ChangeTabCheckingSave, which lets the current tab commit pending changes before switching. It
 * also turns session results for accepting requests and deleting the account into navigation and
 * error codes, and opens edit views for a content or a collection. The nested HomeTab adds
 * sub-panels inside a tab, shows one at a time and returns to a start sub-panel whenever the tab
 * hides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{
    public class HomeController : TabController<string>
    {
        public const string StatsKey         = "Stats";
        public const string RequestsKey      = "Requests";
        public const string EditKey          = "Edit";
        public const string HelpKey          = "Help";
        public const string ProfileKey       = "Profile";
        public const string ContentsKey      = "Contents";
        public const string ClassesKey       = "Classes";
        public const string NotificationsKey = "Notifications";

        /// <summary>
        /// Read on each access: teachers land on Classes and everyone else on Requests. It needs a
        /// session user, because User is dereferenced without a check.
        /// </summary>
        public static string HomeKey => Commerce.Instance.Session.User.IsTeacher ? ClassesKey : RequestsKey;

        [SerializeField]
        private HomeNavigator navigator;

        /// <summary>
        /// data is tried first as a Content and then as a Collection. A cast to the wrong type
        /// throws and is ignored, so only the matching branch runs. With null data both casts
        /// succeed, but the null checks skip both branches.
        /// </summary>
        public void GotoEdit(object data, Action<bool> callback)
        {
            try
            {
                var content = (Content) data;
                if (content != null)
                {
                    Commerce.Instance.Session.SetCurrentContent(content);
                    EditContents();
                }
            }
            catch { /* ignored */ }

            try
            {
                var collection = (Collection) data;
                if (collection != null)
                {
                    Commerce.Instance.Session.SetCurrentCollection(collection);
                    EditCollections();
                }
            }
            catch { /* ignored */ }
        }

        private void Update()
        {
            // Pressing Escape while home is active asks whether to quit; the Cancel handler does
            // nothing.
            if (!Input.GetKeyDown(KeyCode.Escape)) return;
            Escape();
        }

        void Escape()
        {
            Commerce.Instance.MessageBox.Show(
                title: "Exit Application",
                subtitle: null,
                content: "Would you like to exit Calnotec Studio?",
                footer: null,
                yesText: "Yes",
                noText: "Cancel",
                center: true,
                showInputField: false,
                yes: () =>
                {
                    Debug.Log("Quit application");
                    Application.Quit();
                },
                no: () =>
                {
                    
                },
                highlightYes: false,
                highlightNo: false
                );
        }


        /// <summary>
        /// When we need change the tab checking if there is a change to commit first
        /// </summary>
        /// <param name="tabId"> The tab Id that we want to change</param>
        public void ChangeTabCheckingSave(string tabId)
        {
            // With no current tab, as when CurrentTabId still holds its default before the first
            // switch, the requested id is ignored and the home tab is shown. Otherwise a tab with
            // uncommitted changes commits first and the switch happens in its completion callback,
            // so if the commit never calls back, the tab does not change.
            var currentTab = GetTab(CurrentTabId);
            if(currentTab != null)
            {
                if (currentTab.HasChangesToCommit())
                {
                    currentTab.CommitChanges(()=>
                    {
                        ChangeTab(tabId);
                    });
                    return;
                }
                ChangeTab(tabId);
                return;
            }
            ChangeTab(HomeKey);

        }

        /// <summary>
        /// When we only want to change the tab but ignore any possible change to meanwhile
        /// </summary>
        /// <param name="tab"></param>
        public void ChangeTabIgnoreSave(string tab)
        {
            // Switches even if the current tab has uncommitted changes.
            ChangeTab(tab);
        }

        public void EditContents()
        {
            // The sub-panel state is set before ChangeTab, so it is in place when ShowOrHide
            // triggers the tab's OnWillShow.
            GetTab<EditTab>().SetState(EditTab.TabSubPanelState.CONTENT_EDITION_PANEL);
            ChangeTab(EditKey);
        }

        public void EditCollections()
        {
            GetTab<EditTab>().SetState(EditTab.TabSubPanelState.COLLECTION_EDITION_PANEL);
            ChangeTab(EditKey);
        }

        public override void Initialize()
        {
            // base.Initialize must run first, because it collects and initializes the tabs that
            // later lookups use.
            base.Initialize();
            navigator.Initialize();
            // The lambda reads HomeKey at click time, so the home button follows the current
            // user's role.
            navigator.HomeClicked += () => OnNavigatorClicked(HomeKey);
            navigator.TabClicked += OnNavigatorClicked;
        }

        public void SetUnreadNotifications(bool unread)
        {
            navigator.SetUnreadNotifications(unread);
        }

        /// <summary>
        /// Looks up the Notifications tab by id and casts it to NotificationsTab to start or stop
        /// its notification requests.
        /// </summary>
        public void EnableNotificationUpdateCorrotine(bool enable)
        {
            ((NotificationsTab)GetTab(NotificationsKey)).StartOrStopNotificationsRequests(enable);
        }
        public void ShowOrHide(bool value)
        {
            // When shown, the username is refreshed and, if a session exists, the Classes button
            // is shown only for teachers; when hidden, the unread icon is cleared.
            if (value)
            {
                navigator.SetUsername(Commerce.Instance.Session.UserFirstName);
                if (Commerce.Instance.Session.HasSession){
                    navigator.ToggleTabButton(ClassesKey, Commerce.Instance.Session.User.IsTeacher);
                }
            }
            else
            {
                UpdateUnreadMessagesIcon(false);
            }

            gameObject.SetActive(value);
        }

        public enum HomeErrors
        {
            NetworkProblem,
            RequestAlreadyTaken,
            UnknownError,
            SongNotFound,
            ExceedAllowedWorkAmount
        }

        public void TryAcceptRequest(string email, Request request, Action<HomeErrors?> callback)
        {
            // On success with content, the caller receives null to signal no error, and the
            // content then opens in the editor; on success without content, the Contents tab is
            // shown. Failures map one to one onto HomeErrors, and any other result becomes
            // UnknownError.
            Commerce.Instance.Session.TryAcceptRequest(email, request.Id, (result, content) =>
            {
                if (result == WebResults.RequestsAccept.Success)
                {
                    if (content != null)
                    {
                        callback(null);

                        GotoEdit(content, success =>
                        {
                            if (!success)
                            {
                                Commerce.Instance.ShowPopupNetworkProblem();
                            }
                        });
                    }
                    else
                    {
                        // Created the project, then navigate to Contents
                        ChangeTab(ContentsKey);
                    }
                }
                else
                {
                    switch (result)
                    {
                        case WebResults.RequestsAccept.RequestTaken:
                            callback(HomeErrors.RequestAlreadyTaken);
                            break;
                        case WebResults.RequestsAccept.NetworkProblem:
                            callback(HomeErrors.NetworkProblem);
                            break;
                        case WebResults.RequestsAccept.SongNotFound:
                            callback(HomeErrors.SongNotFound);
                            break;
                        case WebResults.RequestsAccept.ExceedAllowedWorkAmount:
                            callback(HomeErrors.ExceedAllowedWorkAmount);
                            break;
                        default:
                            callback(HomeErrors.UnknownError);
                            break;
                    }
                }
            });
        }

        public void TryDeleteAccount(string password, Action<WebResults.UserDelete> callback)
        {
            // On success the app returns to login, which logs the session out, before the callback
            // receives the result; other results are passed straight on.
            Commerce.Instance.Session.TryDeleteAccount(Commerce.Instance.Session.User.id, password, result =>
            {
                if (result == WebResults.UserDelete.Success)
                {
                    Commerce.Instance.GotoLogin();
                }
                callback(result);
            });
        }

        public void UpdateUnreadMessagesIcon(bool p_showIcon)
        {
            navigator.SetUnreadNotifications(p_showIcon);
        }

        protected override void ChangeTab(string tabId)
        {
            base.ChangeTab(tabId);
            // Highlights the tab's navigator button after the switch.
            navigator.HighlightButton(tabId);
        }

        private void OnNavigatorClicked(string tabId)
        {
            ChangeTabCheckingSave(tabId);
        }

        /// <summary>
        /// Tab whose HomeTabSubPanel children form a set of sub-panels keyed by their SubTabID,
        /// with at most one shown at a time.
        /// </summary>
        public abstract class HomeTab<SubTabID> : Tab<string>
        {
            protected Dictionary<SubTabID, HomeTabSubPanel<SubTabID>> dictionaryOfSubPanel;
            [Tooltip("Set it in inspector for starting with the selected subPage")]
            [SerializeField] protected SubTabID startSubPanel;
            protected SubTabID currentSubPanel;

            #region Public methods

            public override void Initialize()
            {
                base.Initialize();
                InitializeSubTabs();
            }

            #endregion

            #region Private methods

            private void InitializeSubTabs()
            {
                dictionaryOfSubPanel = new Dictionary<SubTabID, HomeTabSubPanel<SubTabID>>();
                currentSubPanel = startSubPanel;

                // Inactive children are included. Each sub-panel's type must be unique, because a
                // duplicate makes Dictionary.Add throw during Initialize.
                var subPanels = GetComponentsInChildren<HomeTabSubPanel<SubTabID>>(true);
                foreach (var subPanel in subPanels)
                {
                    // Fill dictionary
                    dictionaryOfSubPanel.Add(subPanel.GetSubPanelType(), subPanel);
                    // Subscribe to On Request to change panel's event
                    subPanel.onRequestChangeToOtherPanel = ChangeSubPanel;
                    // Initialize subPanel
                    subPanel.Initialize();
                }
            }

            #endregion

            #region Public Methods

            public override void OnWillShow()
            {
                base.OnWillShow();
                // If the current id has no registered sub-panel, only the base behaviour runs.
                if (!dictionaryOfSubPanel.ContainsKey(currentSubPanel))
                    return;

                dictionaryOfSubPanel[currentSubPanel].OnWillShow();
            }

            public SubTabID GetCurrentSubPanel()
            {
                return currentSubPanel;
            }

            public override void OnDidHide()
            {
                base.OnDidHide();

                if (dictionaryOfSubPanel.ContainsKey(currentSubPanel))
                {
                    dictionaryOfSubPanel[currentSubPanel].OnDidHide();
                }
                // Reset after hiding, so the next time the tab is shown it opens on startSubPanel.
                currentSubPanel = startSubPanel;
            }

            /// <summary>
            /// Example: switching from A to B runs A's OnDidHide, sets currentSubPanel to B, then
            /// runs B's OnWillShow. An unknown id is still stored as current, leaving no sub-panel
            /// shown.
            /// </summary>
            protected void ChangeSubPanel(SubTabID nextTabID)
            {
                // If any other SubPanel is showing
                if (dictionaryOfSubPanel.ContainsKey(currentSubPanel))
                {
                    // Hide current subPanel
                    dictionaryOfSubPanel[currentSubPanel].OnDidHide();
                }

                // Update current SubPanel
                currentSubPanel = nextTabID;

                // Show new SubPanel
                if (dictionaryOfSubPanel.ContainsKey(nextTabID))
                {
                    dictionaryOfSubPanel[nextTabID].OnWillShow();
                }
            }
            #endregion
        }
    }
}
