/*
 * When a pointer is released over this object, fires OnEndEdit with the slider's current value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_DorderiaPlayer
{
  public class SliderUp : MonoBehaviour, IPointerUpHandler
  {
    [SerializeField]
    private Slider slider;

    public Slider.SliderEvent OnEndEdit = new Slider.SliderEvent();

    public void OnPointerUp(PointerEventData eventData)
    {
      OnEndEdit.Invoke(slider.value);
    }
  }
}
