/*
 * Holds the Help tab's question and answer pairs, sortable by question.
 */
using System;
using UnityEngine;

namespace Component_Commerce
{
	/// <summary>Questions and answers shown in the Help tab.</summary>
	public class Help : ScriptableObject
	{
		[Serializable]
		public class Question : IComparable<Question>, IComparable
		{
			public string question;
			public string answer;

			/// <summary>
			/// Questions sort by text, ignoring case. A null other sorts first, and a non-Question
			/// object compares as null.
			/// </summary>
			public int CompareTo(Question other)
			{
				return other == null ? 1 : string.Compare(question, other.question, StringComparison.OrdinalIgnoreCase);
			}

			public int CompareTo(object obj)
			{
				return CompareTo(obj as Question);
			}
		}

		public Question[] questions = new Question[0];
	}
}
