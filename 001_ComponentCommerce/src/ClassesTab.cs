using System;
using System.Collections;
using UnityEngine;

namespace Component_Commerce {
	/// <summary>
	/// Teachers' tab: the tree of their classes, modules, topics and lessons beside the editor of
	/// the node chosen. Leaving the tab first waits for the edits still being sent.
	/// </summary>
	public class ClassesTab : HomeController.HomeTab<ClassesTab.TabSubPanelState> {
		public override string TabId => "Classes";

		public enum TabSubPanelState {
			DEFAULT
		}

		[SerializeField]
		private TreeClassController treeClassController;
		[SerializeField]
		private TreeEditor treeEditor;

		public override void OnWillShow() {
			base.OnWillShow();
			treeClassController.Initialize(null);
		}

		public override void OnDidHide() {
			base.OnDidHide();
			treeEditor.CloseEditors();
		}

		public override bool HasChangesToCommit() {
			return treeEditor.HasContentToSave();
		}

		public override void CommitChanges(Action onEndCommit) {
			StartCoroutine(WaitForSaves(onEndCommit));
		}

		private IEnumerator WaitForSaves(Action onEndCommit) {
			Commerce.Instance.Waiting = true;
			yield return new WaitUntil(() => !treeEditor.HasContentToSave());
			Commerce.Instance.Waiting = false;
			onEndCommit?.Invoke();
		}
	}
}
