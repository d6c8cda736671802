/*
 * Draws a three-column table of GameObjects, each row with an expand toggle, an active toggle and
 * an edit button. The table is rebuilt by immediate-mode GUILayout calls on every OnGUI pass. The
 * constructor only records a root, or switches to listing every loaded scene when the root is
 * null. Styles are built lazily on the first draw, where GUI.skin can be read. Rows come from a
 * recursive walk that descends into children only when that row's expand flag is set; the flags
 * live in a jagged list indexed by depth and sibling position.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebar.Util.DesignConsole
{
    /// <summary>
    /// A DesignConsole screen that displays and switches game objects on and off
    /// </summary>
    public class DesignConsoleBrowseGameObjectsScreen : DesignConsoleScreen
    {
        /// <summary>
        /// Tested with Unity's overloaded bool conversion in OnGUI, so a root that has been
        /// destroyed reads as false and the lost-configuration message is shown instead.
        /// </summary>
        private GameObject Root;
        /// <summary>
        /// Set only when the constructor receives a null root; while true, OnGUI ignores Root and
        /// lists the root objects of every loaded scene.
        /// </summary>
        private bool AllGameObjects;
        private GUIStyle textStyle;
        private GUIStyle toggleStyle;
        private GUIStyle buttonStyle;
        /// <summary>
        /// Initializes a new instance of the Rebar.Util.DesignConsole.DesignConsoleBrowseGameObjectsScreen class. This class
        /// shows "active" toggles for the specifed game object and all its children
        /// </summary>
        /// <param name="name">The name to show for the root object</param>
        /// <param name="root">The first GameObject to toggle active toggles on and their children; null to do all game objects in the scene 
        /// that have an active toggle</param>
        public DesignConsoleBrowseGameObjectsScreen(string name, GameObject root) : base(name + " Configuration")
        {
            if (root==null)
            {
                AllGameObjects = true;
            }

            this.Root = root;
        }

        private void InitializeStyle()
        {
            // textStyle acts as the marker for all three styles, so they are built together once,
            // on the first draw.
            if (textStyle==null)
            {
                // Copies of the skin styles let font sizes and margins change without altering the
                // shared skin. Each size is multiplied by DesignConsoleControl.Scale and truncated
                // by the int cast, e.g. a scale of 1.5 gives 18 for labels and 21 for toggles and
                // buttons.
                textStyle = new GUIStyle(GUI.skin.label);
                textStyle.fontSize = (int)(12 * DesignConsoleControl.Scale);

                toggleStyle = new GUIStyle (GUI.skin.toggle);
                toggleStyle.fontSize = (int)(DesignConsoleControl.Scale * 14);
                int margin = (int)(6 * DesignConsoleControl.Scale);
                toggleStyle.margin = new RectOffset(margin, margin, margin, margin);

                buttonStyle = new GUIStyle (GUI.skin.button);
                buttonStyle.fontSize = (int)(14 * DesignConsoleControl.Scale);
                buttonStyle.margin = new RectOffset(margin, margin, margin, margin);
            }
        }

        /// <summary>
        /// Recomputed on every draw from the window width, so the columns follow the window when it
        /// is resized.
        /// </summary>
        private float screenWidth, col1Width, col2Width, col3Width;
        /// <summary>
        /// Expand flags indexed first by depth, then by sibling index; any entry not yet stored
        /// reads as collapsed.
        /// </summary>
        List<List<bool>> expanded = new List<List<bool>>();
        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            if (Root || AllGameObjects)
            {
                InitializeStyle();

                GUILayout.BeginHorizontal();
                // The columns take 85% of the window, split 3:1:1; a 500-wide window gives 425, so
                // 255 for names and 85 each for the toggle and the button.
                screenWidth = displayer.WindowRect.width * .85f;
                col1Width = 3f * screenWidth / 5f;
                col2Width = col3Width = screenWidth / 5f;
                GUILayout.Label("Expand", textStyle, GUILayout.Width(col1Width));
                GUILayout.Label("Active", textStyle, GUILayout.Width(col3Width));
                GUILayout.Label("Edit", textStyle, GUILayout.Width(col2Width));
                GUILayout.EndHorizontal();

                if (AllGameObjects)
                {
                    // Each scene gets a bold label, and its roots are drawn at level 1 with a
                    // two-space indent, so level 0 of the flag list is not used in this mode.
                    for (int i = 0; i < SceneManager.sceneCount; i++)
                    {
                        Scene scene = SceneManager.GetSceneAt(i);
                        GUILayout.Label("<b>" + scene.name + "</b>", textStyle);
                        var rootObjects = scene.GetRootGameObjects();
                        for (int j = 0; j < rootObjects.Length; j++)
                        {
                            DisplayCheckboxesForActivatedObjectsRecursively(displayer, rootObjects[j], "  ", 1, j);
                        }
                    }
                }
                else
                {
                    DisplayCheckboxesForActivatedObjectsRecursively(displayer, Root, string.Empty, 0, 0 );
                    
                }
            }
            else
            {
                // Reached when the root given to the constructor has since been destroyed, for
                // example when its scene is unloaded.
                DesignConsoleTextControl.DisplayOnce("You've left the scene or reloaded it. Your current configuration was lost.", false);
            }

        }

        private void DisplayCheckboxesForActivatedObjectsRecursively(DesignConsoleDisplayer displayer, GameObject go, string prefix, int level, int index)
        {
            GUILayout.BeginHorizontal();

            // The toggle returns the possibly flipped value, and SetExpanded stores it on every
            // draw, growing the lists as needed.
            SetExpanded(level, index, GUILayout.Toggle(GetExpanded(level, index), prefix + go.name, toggleStyle, GUILayout.Width(col1Width) ));
            // SetActive receives the toggle's result every frame; it equals activeSelf unless the
            // user clicked this frame.
            go.SetActive(GUILayout.Toggle(go.activeSelf, "active", toggleStyle, GUILayout.Width(col3Width) ));
            if (GUILayout.Button("edit", buttonStyle, GUILayout.Width(col2Width) ))
            {
                displayer.PushScreen(new DesignConsoleBrowseComponentsScreen(go));
            }
            
            GUILayout.EndHorizontal();

            // Only recurse into children if we're expanded (not necessarily active)
            if (GetExpanded(level, index))
            {
                int i = 0;
                // Iterating a Transform yields its direct children in order, so i is the sibling
                // index used as the expand key at the next depth.
                foreach (Transform child in go.transform)
                {
                    DisplayCheckboxesForActivatedObjectsRecursively(displayer, child.gameObject, prefix + "    ", level+1, i);
                    i++;
                }
            }
        }

        // Toggle doesn't store the on/off state for us, so it is cached per level and index.

        private bool GetExpanded(int level, int index)
        {
            // The short-circuit checks stop an unseen level or index from throwing; such entries
            // count as false.
            return ( expanded.Count > level && expanded[level].Count > index && expanded[level][index] );
        }

        private void SetExpanded(int level, int index, bool value)
        {
            // Pads with empty levels and false entries so the indexer below is in range. For
            // example, setting level 2, index 3 on an empty list adds three levels and then four
            // flags at level 2.
            while (expanded.Count <= level)
            {
                expanded.Add(new List<bool>());
            }

            List<bool> atLevel = expanded[level];
            while (atLevel.Count <= index)
            {
                atLevel.Add(false);
            }

            expanded[level][index] = value;
        }
    }
}
