/*
 * Builds a design-console page for editing a Fish: name, description, jump count, and every public
 * instance field of type FishExpression found by reflection. The constructor fills parallel arrays
 * of fields, edit text and expression objects. OnGUI draws a text field for each entry, pushes
 * changed text into the expression's Source, and colours the label red or cyan by comparing the
 * two.
 */
using UnityEngine;

using System.Linq;
using System.Reflection;

using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;

class DesignConsoleTackleBoxFishScreen : DesignConsoleScreen
{
    System.Reflection.FieldInfo[] allFields;
    string[] values;
    Fish.FishExpression[] expressions;

    public DesignConsoleTackleBoxFishScreen(string name, Fish item) : base(name)
    {
        AddTextField("Name", item.Name, (string value) => { item.Name = value; } );
        AddTextField("Description", item.Description, (string value) => { item.Description = value; });
        AddFloatTextField("Jump Count", 0, float.MaxValue, () => item.JumpCount, (float value) => item.JumpCount = value);


        // GetType gives the runtime type, so FishExpression fields declared on a subclass are
        // included too.
        allFields = item.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(field => field.FieldType == typeof(Fish.FishExpression)).ToArray();
        values = new string[allFields.Length];
        expressions = new Fish.FishExpression[allFields.Length];
        for (int i = 0; i < allFields.Length; i++)
        {
            expressions[i] = (Fish.FishExpression) allFields[i].GetValue(item);
            values[i] = expressions[i].Source;
        }
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        DesignConsoleTextControl.DisplayOnce("<b>Fish parameters</b>\nKey: <color=red>Invalid</color>, <color=cyan>Constant</color>: (value), Other\nVariables:\n  FishScale: 0-1\n  FishScaleFactor: 1-2\n  FishSize: 1, 2, or 3");
        for (int i = 0; i < values.Length; i++)
        {
            string fieldName = allFields[i].Name;
            // Red when the typed text differs from the expression's Source, which the on-screen
            // key calls Invalid.
            if (values[i] != expressions[i].Source)
            {
                fieldName = "<color=red>" + fieldName + "</color>";
            }
            else if (expressions[i].Expression.IsConstant)
            {
                // Cyan for constant expressions, with the computed value shown after the name.
                fieldName = "<color=cyan>" + fieldName + "</color>: " + expressions[i].Expression.GetValue().ToString();
            }
            string value = DesignConsoleTextFieldControl.DisplayOnce(fieldName, values[i]);
            if (value != values[i])
            {
                values[i] = value;
                // values keeps the raw text even if Source ends up different, which is what the
                // red check compares.
                expressions[i].Source = value;
            }
        }
    }
}
