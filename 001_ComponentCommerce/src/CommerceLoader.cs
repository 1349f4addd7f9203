/*
 * Adds the CommerceMain scene once: on Awake it loads it additively when no Commerce exists,
 * otherwise removes this component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Component_Commerce
{
	public class CommerceLoader : MonoBehaviour
	{
		public void Awake()
		{
			if (FindObjectOfType<Commerce>() == null)
				SceneManager.LoadScene("CommerceMain", LoadSceneMode.Additive);
			else
				Destroy(this);
		}
	}
}
