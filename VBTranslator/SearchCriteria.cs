/*
 * Describes a child lookup: a name, a mask of symbol kinds (all kinds by default), optional call
 * arguments and a flag to ignore them. The name can be read with its array suffix hidden.
 * SanitizedName also strips a trailing VB type character; it is cached and recomputed whenever
 * HideArrayBrackets is set.
 */
using System;

namespace VBTranslator
{
	/// <summary>
	/// Summary description for SearchCriteria.
	/// </summary>
	[Serializable]
	public class SearchCriteria
	{
		public SearchCriteria(string name)
		{
			this.name = name;
		}

		public SearchCriteria(string name, Symbol.SymbolType symbolTypeFlags)
		{
			this.name = name;
			this.symbolTypeFlags = symbolTypeFlags;
		}

		public SearchCriteria(string name, Symbol.SymbolType symbolTypeFlags, Symbol[] arguments)
		{
			this.name = name;
			this.symbolTypeFlags = symbolTypeFlags;
			this.arguments = arguments;
		}

		public SearchCriteria(string name, Symbol.SymbolType symbolTypeFlags, Symbol[] arguments, bool ignoreArguments)
		{
			this.name = name;
			this.symbolTypeFlags = symbolTypeFlags;
			this.arguments = arguments;
			this.ignoreArguments = ignoreArguments;
		}

		public Symbol.SymbolType SymbolTypeFlags
		{
			get
			{
				return this.symbolTypeFlags;
			}
		}

		public Symbol[] Arguments
		{
			get
			{
				return this.arguments;
			}
		}


		public string Name
		{
			get
			{
				// With brackets hidden, everything from the first '[' onward is dropped, e.g.
				// "Int32[,]" reads as "Int32".
				string name = this.name;
				if (this.hideArrayBrackets && this.name != null)
				{
					string arrayBrackets = GetArrayBrackets(this.name);
					if (arrayBrackets.Length > 0)
					{
						name = this.name.Substring(0, this.name.Length - arrayBrackets.Length);
					}
				}
				return name;
			}
		}

		public bool IgnoreArguments
		{
			get
			{
				return this.ignoreArguments;
			}
		}

		public bool IsArrayName
		{
			get
			{
				// Reads Name, so while brackets are hidden this is always false and ArrayBrackets
				// is empty.
				return this.ArrayBrackets.Length > 0;
			}
		}

		public bool HideArrayBrackets
		{
			get
			{
				return this.hideArrayBrackets;
			}
			set
			{
				this.hideArrayBrackets = value;
				// Refreshes the cache; otherwise SanitizedName would keep the name from before the
				// switch.
				this.sanitizedName = SearchCriteria.SanitizeName(this.Name);
			}
		}

		public string ArrayBrackets
		{
			get
			{
				return GetArrayBrackets(this.Name);
			}
		}

		public string SanitizedName
		{
			get
			{
				if (this.sanitizedName == null)
				{
					this.sanitizedName = SearchCriteria.SanitizeName(this.Name);
				}
				return this.sanitizedName;
			}
		}

		public static string SanitizeName(string name)
		{
			string sanitized = name;
			if (name != null && name.Length > 0)
			{
				// Checks only the last character. For example, "count%" becomes "count", and "x$$"
				// loses only one '$'. Null or empty names are returned unchanged.
				if (name.LastIndexOfAny("%&@!#$".ToCharArray(), name.Length-1, 1) >= 0)
				{
					sanitized = name.Substring(0, name.Length-1);
				}
			}
			return sanitized;
		}

		private static string GetArrayBrackets(string name)
		{
			string arrayBrackets = "";
			if (name != null)
			{
				int arrayIndex = name.IndexOf('[');
				if (arrayIndex != -1)
				{
					arrayBrackets = name.Substring(arrayIndex);
				}
			}
			return arrayBrackets;
		}

		#region Private Members
		private string name;
		private string sanitizedName;
		private Symbol.SymbolType symbolTypeFlags = Symbol.SymbolType.All;
		private Symbol[] arguments;
		private bool ignoreArguments;
		private bool hideArrayBrackets;
		#endregion
	}
}
