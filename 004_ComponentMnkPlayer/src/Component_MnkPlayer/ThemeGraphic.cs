/*
 * Marks a Graphic for theming; Apply sets the colour of every marked Graphic under root, inactive
 * ones included.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    [RequireComponent(typeof(Graphic))]
    public class ThemeGraphic : MonoBehaviour
    {
        public static void Apply(GameObject root, Color color)
        {
            foreach (ThemeGraphic graphic in root.GetComponentsInChildren<ThemeGraphic>(true))
            {
                graphic.GetComponent<Graphic>().color = color;
            }
        }
    }
}
