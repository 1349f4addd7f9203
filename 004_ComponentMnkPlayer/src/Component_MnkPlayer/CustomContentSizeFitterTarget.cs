/*
 * Sits on the measured object and asks the linked CustomContentSizeFitter for an immediate layout
 * rebuild whenever this object is enabled or its size changes, so the fitter's width follows it.
 * Does nothing while no fitter is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Component_MnkPlayer
{
    [ExecuteInEditMode, RequireComponent(typeof(RectTransform))]
    public class CustomContentSizeFitterTarget : UIBehaviour
    {
        [SerializeField] private CustomContentSizeFitter customContentSizeFitter;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (customContentSizeFitter != null)
            {
                customContentSizeFitter.ForceDirty();
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            if (customContentSizeFitter != null)
            {
                customContentSizeFitter.ForceDirty();
            }
        }
    }
}
