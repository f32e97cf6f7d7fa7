/*
 * Keeps a fixed set of named yes/no options in a hashtable whose keys are all set by the
 * constructor. GetValue and SetValue accept only those keys, so no option can be added after
 * construction. GetHashtable hands out a copy for each run, so whatever the consumer adds to that
 * copy never reaches this object.
 */
using System;
using System.Collections;

namespace VBTranslatorAddin
{
	/// <summary>
	/// The named yes/no options of a translation. The defaults give the C# writer its normal output.
	/// </summary>
	[Serializable]
	public class Options
	{
		#region Private member variables

		/// <summary>
		/// Option name -> bool.
		/// </summary>
		private Hashtable values = new Hashtable();

		#endregion

		#region Construction

		/// <summary>
		/// Each option must get a default here, because CheckName treats only these keys as valid
		/// names.
		/// </summary>
		public Options()
		{
			// the translator
			values["KeepIntermediateFiles"] = false;
			values["ThrowException"] = false;

			// the C# writer
			values["AddExplicitCasts"] = true;
			values["AddNewlineBeforeCurly"] = true;
			values["IncludeSourceComments"] = true;
			values["IncludeSourceBlankLines"] = true;
			values["CommentDeadPrivateFields"] = false;
			values["EliminateDependenciesOnVisualBasic"] = false;
			values["AddSourceLineNumbers"] = false;
			values["IncludeSymbolTables"] = false;
			values["UseUnTouchedCounts"] = false;
		}

		#endregion

		#region Access

		/// <summary>
		/// The value of a named option.
		/// </summary>
		public bool GetValue(string name)
		{
			CheckName(name);
			// Every stored value comes from this class as a bool, so the cast holds.
			return (bool)values[name];
		}

		/// <summary>
		/// Sets a named option.
		/// </summary>
		public void SetValue(string name, bool value)
		{
			CheckName(name);
			values[name] = value;
		}

		/// <summary>
		/// A new table of every option (name -> value) for one run, with the edition flags the
		/// C# writer needs; the translator adds its own entries to it.
		/// </summary>
		public Hashtable GetHashtable()
		{
			// Copying keeps the edition flags and the translator's own entries out of values, so
			// they never become names that CheckName accepts.
			Hashtable table = new Hashtable(values);
			table["IsProfessional"] = Connect.IsProfessional;
			table["IsVS2003"] = Connect.IsVS2003;
			return table;
		}

		private void CheckName(string name)
		{
			// The default Hashtable comparer is case-sensitive, so "throwexception" is rejected
			// even though "ThrowException" is valid.
			if (!values.ContainsKey(name))
			{
				throw new ArgumentException("Unknown option (" + name + ").", "name");
			}
		}

		#endregion
	}
}
