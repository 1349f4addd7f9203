/*
 * Holds the tabs found among its children and shows one at a time by id. Initialize must run
 * before GetTab or ChangeTab, since it fills the tab array.
 */
using System.Linq;
using UnityEngine;

namespace Component_Commerce
{
    public abstract class TabController<Id> : MonoBehaviour
    {
        public Id CurrentTabId => currentTabId;

        public T GetTab<T>() where T : Tab<Id>
        {
            return tabs.FirstOrDefault(tab => tab is T) as T;
        }

        public Tab<Id> GetTab(Id id)
        {
            // Returns the first tab whose id matches, or null.
            return tabs.FirstOrDefault(tab => tab.TabId.Equals(id));
        }

        public virtual void Initialize()
        {
            tabs = GetComponentsInChildren<Tab<Id>>(true);

            foreach (var tab in tabs)
            {
                tab.gameObject.SetActive(false);
                tab.Initialize();
            }
        }

        protected virtual void ChangeTab(Id tabId)
        {
            currentTabId = tabId;

            foreach (var tab in tabs)
            {
                // Every tab gets ShowOrHide, so the previous tab hides and the new one shows; an
                // id with no tab hides them all.
                tab.ShowOrHide(tab.TabId.Equals(tabId));
            }
        }

        private Id currentTabId;

        private Tab<Id>[] tabs;
    }
}
