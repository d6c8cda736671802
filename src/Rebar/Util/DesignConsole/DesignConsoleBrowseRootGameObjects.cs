using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebar.Util.DesignConsole
{
    /// <summary>
    /// A DesignConsole screen that lets you navigate to root game objects and control their children
    /// </summary>
    public class DesignConsoleBrowseRootGameObjects : DesignConsoleScreen
    {
        /// <summary>
        /// Constructs a screen that allows one to browse over all game objects
        /// </summary>
        public DesignConsoleBrowseRootGameObjects() : base("Browse Root Objects")
        {
            UpdateRoots();
        }

        public override void OnAppear()
        {
            UpdateRoots();
        }

        public override void OnShow()
        {
            UpdateRoots();
        }

        GameObject[] roots;

        private void UpdateRoots()
        {
            // Only the active scene's roots are listed. They are cached and refreshed on
            // construction, show and appear, not on every frame.
            roots = SceneManager.GetActiveScene().GetRootGameObjects();
        }

        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            foreach (var root in roots)
            {
                // A cached root may have been destroyed since the last refresh; Unity's bool test
                // catches this and a grey placeholder is drawn instead.
                if (root)
                {
                    if (DesignConsoleButtonControl.DisplayOnce(root.name))
                    {
                        displayer.PushScreen(new DesignConsoleBrowseGameObjectsScreen("Browse " + root.name, root));
                    }
                }
                else
                {
                    DesignConsoleButtonControl.DisplayOnce("<color=grey>Destroyed Game Object</color>");
                }
            }

        }
    }
}
