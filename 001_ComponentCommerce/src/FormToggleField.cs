using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    /// <summary>
    /// A yes/no choice of a registration form page (teacher, producer); valueField follows the
    /// toggle and each change is told through onToggleChanged.
    /// </summary>
    public class FormToggleField : FormField
    {
        public FormInputs formFieldType;

        [NonSerialized] public bool valueField;

        public Action<FormToggleField, bool> onToggleChanged;

        [SerializeField] private Toggle toggle;

        public override FormInputs FieldType => formFieldType;

        private void Awake()
        {
            valueField = toggle.isOn;
            toggle.onValueChanged.AddListener(ToggleChanged);
        }

        private void ToggleChanged(bool value)
        {
            valueField = value;
            onToggleChanged?.Invoke(this, value);
        }
    }
}
