/*
 * Supplies an inspector label array, either given directly or built as one "N.  EnumName" entry
 * for each category and enum value.
 */
using System;
using UnityEngine;

public class NamedArrayAttribute : PropertyAttribute
{
	public readonly string[] names;
	public NamedArrayAttribute(string[] names) { this.names = names; }

	public NamedArrayAttribute(Type type, int type_max, int category_max)
	{
		names = new string[category_max*type_max];
		Array enum_list = Enum.GetNames(type);
		string index = string.Empty;
		for(int i = 0; i < category_max; i++) {
			// With type_max 3, category 1, j 2 gives names[5] = "2.  " plus the third enum name.
			index = (i+1).ToString() + ". ";
			for(int j = 0; j < type_max; j++) {
				names[i*type_max+j] = index + " " + enum_list.GetValue(j);
			}
		}
	}
}
