// Stand-in for Visual Studio: the Properties collections of projects, configurations and project items.
// Each Property reads and writes its value through the project model (the msbuild file on disk), typed as
// Visual Studio types it: strings, booleans, numbers and boxed VSLangProj enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace DevEnv
{
	/// <summary>A named set of properties; names are matched without regard to case.</summary>
	public class DteProperties : EnvDTE.Properties
	{
		#region Fields

		private readonly List<DteProperty> properties = new List<DteProperty>();

		#endregion

		#region Building

		/// <summary>Adds a property; set is null for a read-only one.</summary>
		internal void Add(string name, Func<object> get, Action<object> set)
		{
			properties.Add(new DteProperty(name, get, set));
		}

		/// <summary>The value as VS types it, from its text in the project file (null or "" when it is not set).</summary>
		internal static object FromText(string text, Type type)
		{
			if (type == typeof(string))
			{
				return text ?? "";
			}
			if (type.IsEnum)
			{
				foreach (object value in Enum.GetValues(type))
				{
					if (string.Equals(EnumText(type, value), text, StringComparison.OrdinalIgnoreCase))
					{
						return value;
					}
				}
				int number;
				return Enum.ToObject(type, int.TryParse(text, out number) ? number : 0);
			}
			if (string.IsNullOrEmpty(text))
			{
				return Activator.CreateInstance(type);
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		/// <summary>The text of a value as the project file holds it ("" for null).</summary>
		internal static string ToText(object value, Type type)
		{
			if (value == null)
			{
				return "";
			}
			if (type.IsEnum)
			{
				object enumValue = value is string ? FromText((string)value, type) : Enum.ToObject(type, Convert.ToInt32(value));
				return EnumText(type, enumValue);
			}
			if (type == typeof(bool))
			{
				return Convert.ToBoolean(value) ? "true" : "false";
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The project-file text of a VSLangProj enum value: its name without the enum's own name
		/// (prjOutputTypeWinExe is "WinExe", prjOptionStrictOn is "On", prjWarningLevel2 is "2").
		/// </summary>
		private static string EnumText(Type type, object value)
		{
			string name = Enum.GetName(type, value);
			if (name == null)
			{
				return Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture);
			}
			return name.StartsWith(type.Name) ? name.Substring(type.Name.Length) : name;
		}

		#endregion

		#region Properties members used by the add-in

		/// <summary>The property with the given name, or at the given 1-based index.</summary>
		public EnvDTE.Property Item(object index)
		{
			if (index is string)
			{
				foreach (DteProperty property in properties)
				{
					if (string.Equals(property.Name, (string)index, StringComparison.OrdinalIgnoreCase))
					{
						return property;
					}
				}
				throw new ArgumentException("The parameter is incorrect: no property named '" + index + "'.");
			}
			int position = Convert.ToInt32(index);
			if (position < 1 || position > properties.Count)
			{
				throw new ArgumentException("The parameter is incorrect: no property at " + index + ".");
			}
			return properties[position - 1];
		}

		public IEnumerator GetEnumerator()
		{
			return properties.GetEnumerator();
		}

		#endregion

		#region Members the add-in does not use

		public object Application
		{
			get { throw new NotImplementedException(); }
		}

		public object Parent
		{
			get { throw new NotImplementedException(); }
		}

		public int Count
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}

	/// <summary>One property: its value comes from, and goes to, the project model.</summary>
	public class DteProperty : EnvDTE.Property
	{
		#region Fields

		private readonly string name;
		private readonly Func<object> get;
		private readonly Action<object> set;

		#endregion

		#region Constructors

		internal DteProperty(string name, Func<object> get, Action<object> set)
		{
			this.name = name;
			this.get = get;
			this.set = set;
		}

		#endregion

		#region Property members used by the add-in

		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>The value; setting it changes the project model and the project file on disk.</summary>
		public object Value
		{
			get
			{
				return get();
			}
			set
			{
				if (set == null)
				{
					throw new InvalidOperationException("The property '" + name + "' is read-only.");
				}
				set(value);
			}
		}

		#endregion

		#region Members the add-in does not use

		public void let_Value(object lppvReturn)
		{
			throw new NotImplementedException();
		}

		public object get_IndexedValue(object Index1, object Index2, object Index3, object Index4)
		{
			throw new NotImplementedException();
		}

		public void set_IndexedValue(object Index1, object Index2, object Index3, object Index4, object Val)
		{
			throw new NotImplementedException();
		}

		public short NumIndices
		{
			get { throw new NotImplementedException(); }
		}

		public object Application
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Properties Parent
		{
			get { throw new NotImplementedException(); }
		}

		public EnvDTE.Properties Collection
		{
			get { throw new NotImplementedException(); }
		}

		public object Object
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public EnvDTE.DTE DTE
		{
			get { throw new NotImplementedException(); }
		}

		#endregion
	}
}
