using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Util
{
    /// <summary>
    /// A UI element that content data (an inbox message's or a tournament's view configuration,
    /// keyed by the GameObject's name) can restyle: "active" shows or hides it, "text" replaces the
    /// text of its Text, "color" (an HTML colour such as "#FF8000") tints its Graphic. Missing keys,
    /// or a null configuration, leave it as it is.
    /// </summary>
    public class ConfigurableUIComponent : MonoBehaviour
    {
        public void ApplyConfiguration(Dictionary<string, object> configuration)
        {
            if (configuration == null)
                return;
            if (configuration.ContainsKey("active"))
                gameObject.SetActive(configuration.Get("active", true));
            string text = configuration.Get<string>("text", null);
            Text label = GetComponent<Text>();
            if (text != null && label != null)
                label.text = text;
            Color color;
            Graphic graphic = GetComponent<Graphic>();
            if (graphic != null && ColorUtility.TryParseHtmlString(configuration.Get("color", string.Empty), out color))
                graphic.color = color;
        }
    }
}
