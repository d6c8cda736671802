/*
 * Builds a console screen by reflecting over an object's public instance fields and readable,
 * non-indexed properties, adding one control per member whose closures read and write the live
 * object. Writable bools get toggles, and writable strings and primitives get text fields parsed
 * with the invariant culture. Every other member becomes a read-only line redrawn from its current
 * value.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// The public fields and properties of one configuration item: strings, numbers and bools that can
	/// be written are edited in place, everything else is shown as text.
	/// </summary>
	public class DesignConsoleConfigurationFileItemScreen : DesignConsoleScreen
	{
		public DesignConsoleConfigurationFileItemScreen(string name, object item) : base(name)
		{
			foreach(MemberInfo member in item.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				FieldInfo field = member as FieldInfo;
				PropertyInfo property = member as PropertyInfo;
				// Methods, events, nested types, write-only properties and indexers are skipped.
				if((field == null && property == null) || (property != null && (!property.CanRead || property.GetIndexParameters().Length > 0)))
				{
					continue;
				}

				Type type = field != null ? field.FieldType : property.PropertyType;
				// field and property are locals declared inside the loop body, so each closure
				// keeps its own member.
				Func<object> get = () => field != null ? field.GetValue(item) : property.GetValue(item, null);
				// A readonly field, or a property without a public setter, is not settable and
				// falls through to read-only text.
				bool settable = field != null ? !field.IsInitOnly : property.GetSetMethod() != null;

				if(settable && type == typeof(bool))
				{
					AddToggle(member.Name, () => (bool)get(), value => Set(item, field, property, value));
				}
				else if(settable && (type == typeof(string) || type.IsPrimitive))
				{
					AddTextField(member.Name, () => Convert.ToString(get(), CultureInfo.InvariantCulture), text =>
					{
						try
						{
							// Text that does not parse, or that overflows the type (such as 300
							// for a byte), is dropped, and the member keeps its value.
							Set(item, field, property, Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
						}
						catch(FormatException)
						{
						}
						catch(OverflowException)
						{
						}
					});
				}
				else
				{
					AddText(member.Name, () =>
					{
						try
						{
							return Convert.ToString(get(), CultureInfo.InvariantCulture);
						}
						catch(TargetInvocationException e)
						{
							// A getter that throws is shown as its message in red rich text, and
							// the screen still draws.
							return "<color=red>" + e.InnerException.Message + "</color>";
						}
					});
				}
			}
		}

		private static void Set(object item, FieldInfo field, PropertyInfo property, object value)
		{
			if(field != null)
			{
				field.SetValue(item, value);
			}
			else
			{
				property.SetValue(item, value, null);
			}
		}
	}
}
