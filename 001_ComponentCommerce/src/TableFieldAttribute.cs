using System;

namespace Component_Commerce
{
	/// <summary>
	/// Marks a field of a Content (or of a subclass) whose value goes into Content.ContentTableData,
	/// under the field's name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TableFieldAttribute : Attribute
	{
	}
}
