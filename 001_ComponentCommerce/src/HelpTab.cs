using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
 
namespace Component_Commerce
{
	/// <summary>
	/// Help tab showing the question list and a contact-by-email button.
	/// </summary>
	public class HelpTab : HomeController.HomeTab<HelpTab.TabSubPanelState>
	{
		public enum TabSubPanelState : int
		{
			DEFAULT = 0,
		}
	
		[SerializeField] private Help help;
		[SerializeField] private HelpList helpList;
		[SerializeField] private ScrollRect scroller;
	
		public override string TabId { get { return "Help"; } }
	
	
		// ----==== Button Panel ====----- //
		[UsedImplicitly]
		public void ButtonContactUs()
		{
			EmailHelper.SendEmail("help@studio.example", "Help Manoké Studio", "");
		}
	
	
		// ----==== Specific Methods ===----- //
		
		public override void Initialize ()
		{
			base.Initialize();

            helpList.Initialize();
		}
	
		public override void OnWillShow()
		{
			base.OnWillShow();

			// The list is refilled from the server (the asset's questions when it can't answer) and
			// scrolled back to the top on every show.
			Commerce.Instance.Session.TryGetHelp(result => helpList.Set(result ?? help));
			scroller.verticalNormalizedPosition = 1;
		}
	}
}
