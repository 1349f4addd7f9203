/*
 * Shows one help entry: Set writes the question and answer into their labels.
 */
using UnityEngine;
using UnityEngine.UI;
 
namespace Component_Commerce
{
	public class HelpItem : MonoBehaviour
	{
		[SerializeField] private Text answerLabel;
		[SerializeField] private Text questionLabel;
	
		public void Set(string question, string answer)
		{
			questionLabel.text = question;
			answerLabel.text = answer;
		}
	}
}
