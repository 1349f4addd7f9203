using Component_Calrero;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor
{
	/// <summary>
	/// Shows how many of the synth's voices sound now, out of the player's polyphony.
	/// </summary>
	public class UsedVoicesLabel : MonoBehaviour
	{
		public void Set(DalnodexPlayer player)
		{
			label.text = "Voices: " + player.Synth.ActiveVoiceCount + " / " + player.polyphony;
		}

		[SerializeField] private Text label;
	}
}
