/*
 * Declares an empty scroll item type that adds nothing to ScrollObject.
 */
using UnityEngine;

namespace Component_Commerce
{
    public class ClassTreeItem : ScrollObject
    {
    }
}
