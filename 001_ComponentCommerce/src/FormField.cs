using UnityEngine;

namespace Component_Commerce
{
    /// <summary>
    /// A field of a registration form page; FieldType tells which answer it holds.
    /// </summary>
    public abstract class FormField : MonoBehaviour
    {
        public abstract FormInputs FieldType { get; }
    }
}
