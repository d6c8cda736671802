/*
 * Builds a generic inspector screen for any Unity object, showing its public fields and properties
 * with an editor suited to each member's type. Reflection members are wrapped in FieldOrProperty
 * so that fields and properties are read and written the same way. A shared static table maps
 * types to editor delegates. OnGUI picks an editor for each visible member, trying an exact type
 * match, then the closest registered base type for reference types, then an enum picker. Members
 * that cannot be set, or have no match, are shown as read-only text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq;

namespace Rebar.Util.DesignConsole {

public class DesignConsoleEditUnityObjectScreen : DesignConsoleScreen {
	
	private UnityEngine.Object UnityObject;
	
	/// <summary>
	/// Wraps either a FieldInfo or a PropertyInfo bound to one object, so editors get and set
	/// values without knowing which kind it is.
	/// </summary>
	public abstract class FieldOrProperty {
		public FieldOrProperty( UnityEngine.Object unityObject, MemberInfo info )
		{
			this.UnityObject = unityObject;
			this.MemberInfo = info;
		}
		
		public UnityEngine.Object UnityObject
		{
			get;
			private set;
		}
		
		public MemberInfo MemberInfo
		{
			get;
			private set;
		}
		
		public string Name {
			get {
				return this.MemberInfo.Name;
			}
		}
		
		public abstract Type Type {
			get;
		}
		
		public abstract System.Object Value {
			get;
			set;
		}
		
		public abstract bool Settable
		{
			get;
		}
		
	}
	
	private class ActuallyField : FieldOrProperty {
		
		private FieldInfo field;
		
		public ActuallyField( UnityEngine.Object unityObject, FieldInfo info ) : base(unityObject, info)
		{
			this.field = info;
		}

		public override Type Type {
			get {
				return this.field.FieldType;
			}
		}
		
		public override System.Object Value {
			get {
				return this.field.GetValue(this.UnityObject);
			}
			set {
				this.field.SetValue(this.UnityObject, value);
			}
		}

		/// <summary>
		/// Fields always report settable.
		/// </summary>
		public override bool Settable {
			get {
				return true;
			}
		}
		
	}
	
	private class ActuallyProperty : FieldOrProperty {
		
		private PropertyInfo property;
		
		public ActuallyProperty( UnityEngine.Object unityObject, PropertyInfo info ) : base(unityObject, info)
		{
			this.property = info;
		}
		
		public override Type Type {
			get {
				return this.property.PropertyType;
			}
		}
		
		public override System.Object Value {
			get {
				return this.property.GetValue(this.UnityObject, null);
			}
			set {
				this.property.SetValue(this.UnityObject, value, null);
			}
		}

		public override bool Settable {
			get {
				// GetSetMethod() with no argument returns only a public setter. Properties with no
				// setter, or a non-public one, are shown read-only.
				return (null != this.property.GetSetMethod());
			}
		}
		
	}
	
	private List<FieldOrProperty> members = new List<FieldOrProperty>();
	private HashSet<string> HiddenNames = new HashSet<string>();
	
	public DesignConsoleEditUnityObjectScreen( UnityEngine.Object unityObject, string name, IEnumerable<string> hiddenPropertyAndFieldNames = null ) : base(name)
	{
		this.UnityObject = unityObject;
		
		// GetFields and GetProperties with no flags return only public members. Fields are added
		// before properties, and that is the display order.
		FieldInfo[] fields = unityObject.GetType().GetFields();
		PropertyInfo[] properties = unityObject.GetType().GetProperties();
		foreach (FieldInfo fieldInfo in fields) {
			this.members.Add(new ActuallyField(unityObject, fieldInfo));
		}
		foreach (PropertyInfo propertyInfo in properties) {
			this.members.Add(new ActuallyProperty(unityObject, propertyInfo));
		}
		
		if( null != hiddenPropertyAndFieldNames ) {
			this.HiddenNames.UnionWith(hiddenPropertyAndFieldNames);
		}
	}

	public delegate void FieldEditor( DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member );

	/// <summary>
	/// Public and static, so other code can register editors for more types. Keys must be unique,
	/// because Dictionary.Add throws on a duplicate.
	/// </summary>
	public static readonly Dictionary<Type, FieldEditor> FieldEditors = new Dictionary<Type, FieldEditor>();
	
	static DesignConsoleEditUnityObjectScreen()
	{
		FieldEditors.Add(typeof(bool), ( displayer, screen, member ) => {
			// The member is written back only when the toggle actually changed, so unchanged
			// values are never reassigned each frame.
			bool value = (bool)member.Value;
			bool newValue = DesignConsoleToggleControl.DisplayOnce(member.Name, value);
			if( newValue != value ) {
				member.Value = newValue;
			}
		});

		FieldEditors.Add(typeof(string), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<string>(displayer, screen, member));
		FieldEditors.Add(typeof(byte), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<byte>(displayer, screen, member));
		FieldEditors.Add(typeof(char), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<char>(displayer, screen, member));
		FieldEditors.Add(typeof(decimal), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<decimal>(displayer, screen, member));
		FieldEditors.Add(typeof(double), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<double>(displayer, screen, member));
		FieldEditors.Add(typeof(short), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<short>(displayer, screen, member));
		FieldEditors.Add(typeof(int), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<int>(displayer, screen, member));
		FieldEditors.Add(typeof(long), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<long>(displayer, screen, member));
		FieldEditors.Add(typeof(sbyte), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<sbyte>(displayer, screen, member));
		FieldEditors.Add(typeof(float), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<float>(displayer, screen, member));
		FieldEditors.Add(typeof(ushort), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<ushort>(displayer, screen, member));
		FieldEditors.Add(typeof(uint), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<uint>(displayer, screen, member));
		FieldEditors.Add(typeof(ulong), ( displayer, screen, member ) => StringConvertibleTextFieldFieldEditor<ulong>(displayer, screen, member));
		FieldEditors.Add(typeof(Sprite), ( displayer, screen, member ) => {
			Sprite sprite = (Sprite)member.Value;
			// A UnityEngine.Object that is null or destroyed tests false here, so "(null)" is
			// shown.
			if( DesignConsoleButtonControl.DisplayOnce((member.Name + " : " + (sprite ? sprite.name : "(null)"))) ) {
				displayer.PushScreen(new DesignConsoleEditSpriteScreen(member));
			}
		});
	}
	
	public override void OnGUI (DesignConsoleDisplayer displayer)
	{
		// A destroyed Unity object tests false even while the reference is still held.
		if( this.UnityObject ) {
			foreach (FieldOrProperty member in this.members) {
				if( !this.HiddenNames.Contains(member.Name) ) {
					
					// Each member gets its own try, so one throwing getter or editor shows a red
					// error line while the others still draw.
					try {
						FieldEditor editor = DefaultFieldEditor;
						// TryGetValue sets editor to null when no key matches, which is why it is
						// reset to the default just below.
						if( member.Settable && !FieldEditors.TryGetValue(member.Type, out editor) ) {
							editor = DefaultFieldEditor;
							
							if( !member.Type.IsValueType ) {
								Type bestMatch = null;
								foreach (KeyValuePair<Type, FieldEditor> pair in FieldEditors) {
									if( !pair.Key.IsValueType && pair.Key.IsAssignableFrom(member.Type) ) {
										// A candidate replaces the current best only if it derives
										// from it. Among related registered base types, the most
										// derived one wins.
										if( null == bestMatch || bestMatch.IsAssignableFrom(pair.Key) ) {
											bestMatch = pair.Key;
										}
									}
								}
								
								if( null != bestMatch ) {
									editor = FieldEditors[bestMatch];
								}
							} else if( member.Type.IsEnum ) {
								editor = EnumFieldEditor;
							}
						}
						
						editor(displayer, this, member);
					} catch (Exception e) {
						DesignConsoleTextControl.DisplayOnce(member.Name + "=<color=\"red\">" + e.Message + "</color>");
					}
				}
			}
		} else {
			DesignConsoleTextControl.DisplayOnce("The object you were editing has been destroyed. Your current configuration was lost.");
		}
	}
	
	private void DefaultFieldEditor( DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member )
	{
		DesignConsoleTextControl.DisplayOnce(member.Name + "=" + member.Value);
	}
	
	private void EnumFieldEditor( DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member )
	{
		string[] names = Enum.GetNames(member.Type);
		
		// Enums with three or fewer names are drawn inline. Larger ones show a button that opens a
		// separate screen holding the selection grid.
		if( names.Length <= 3 ) {
			int selectedIndex;
			object[] values;
			SetupEnumSelectionGrid(ref names, out values, out selectedIndex, member);
			
			int newIndex = DesignConsoleSelectionGridControl.DisplayOnce(member.Name, selectedIndex, names, -1);
			if( newIndex != selectedIndex ) {
				member.Value = values[newIndex];
			}
		} else {
			if( DesignConsoleButtonControl.DisplayOnce(member.Name + "=" + member.Value) ) {
				DesignConsoleScreen editScreen = new DesignConsoleScreen("Edit " + member.Name);
				int selectedIndex;
				object[] values;
				SetupEnumSelectionGrid(ref names, out values, out selectedIndex, member);
				editScreen.AddSelectionGrid(null, selectedIndex, names, (int newIndex) => {
					member.Value = values[newIndex];
				}, 3);
				displayer.PushScreen(editScreen);
			}
		}
	}
	
	/// <summary>
	/// An undefined current value gets an extra entry appended so the grid can still show it as
	/// selected. For example, with A=0, B=1 and a value of 5, names become [A, B, "5"], values
	/// become [A, B, 5], and selectedIndex is 2. Names is passed by ref so the caller sees the
	/// extra entry.
	/// </summary>
	private void SetupEnumSelectionGrid( ref string[] names, out object[] values, out int selectedIndex, FieldOrProperty member )
	{
		values = Enum.GetValues(member.Type).Cast<object>().ToArray();
		object currentValue = member.Value;
		selectedIndex = System.Array.IndexOf(values, currentValue);
		if( selectedIndex == -1 ) {
			selectedIndex = names.Length;
			System.Array.Resize(ref names, names.Length + 1);
			names[selectedIndex] = currentValue.ToString();
			System.Array.Resize(ref values, names.Length);
			values[selectedIndex] = currentValue;
		}
	}

	/// <summary>
	/// Edits any type that Convert.ChangeType can parse from the text field string.
	/// </summary>
	private static void StringConvertibleTextFieldFieldEditor<T>( DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member ) where T : IEquatable<T>
	{
		T value = (T)member.Value;
		
		string newValue = DesignConsoleTextFieldControl.DisplayOnce(member.Name, StringUtil.SafeToString(value));
		try {
			T newT;
			
			// For a reference type, which among the registered types is only string, typing "null"
			// sets the member to null.
			if( typeof(T).IsValueType || newValue != "null" ) {
				newT = (T)Convert.ChangeType(newValue, typeof(T));
			} else {
				newT = default(T);
			}
		
			// Value types are compared with IEquatable and reference types with object.Equals, and
			// the member is written only on a real change.
			if( ( typeof(T).IsValueType && !newT.Equals(value) ) || ( !typeof(T).IsValueType && !object.Equals(newT, value) ) ) {
				member.Value = newT;
			}
		} catch( Exception e ) {
			// Text that fails to parse, such as "5x" for an int, throws here and is logged,
			// leaving the member unchanged.
			Debug.LogException(e);
		}
	}
	
}

}
