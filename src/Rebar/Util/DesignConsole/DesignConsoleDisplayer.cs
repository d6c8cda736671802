/*
 * Runs the in-game design console as a Unity immediate-mode GUI component. Screens form a stack
 * kept in static fields, so a destroyed displayer leaves the current screen in place and the next
 * ShowDesignConsole resumes it. Push and pop fire the screens' appear and disappear hooks. Each
 * GUI pass draws a draggable window and hands the scroll area to the current screen. Mouse drags
 * anywhere below the title strip also scroll it. Closing the console saves the gameplay
 * configuration constants file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleDisplayer : MonoBehaviour
	{		
		/// <summary>
		/// Static, so the screen and its back stack outlive any single displayer instance.
		/// </summary>
		private static DesignConsoleScreen currentScreen;
		private static List<DesignConsoleScreen> screens = new List<DesignConsoleScreen>();
		
		/// <summary>
		/// Needs a public parameterless constructor, because ShowDesignConsole creates it through
		/// reflection with no arguments.
		/// </summary>
		private static Type InitialScreenType = typeof(DesignConsoleMainScreen);
		
		private EventSystem disabledSystem;
		
		public static void SetMainScreenType<T>()
			where T : DesignConsoleScreen
		{
			InitialScreenType = typeof(T);
		}
		
		public static DesignConsoleDisplayer ShowDesignConsole(GameObject parent, DesignConsoleScreen firstScreen = null)
		{
			//We only want one displayer at a time
			foreach(DesignConsoleDisplayer i in FindObjectsOfType<DesignConsoleDisplayer>())
			{
				// Destroys only the displayer components, not their GameObjects.
				Destroy(i);
			}
			
			DesignConsoleDisplayer displayer = parent.AddComponent<DesignConsoleDisplayer>();
			
			// On a first show the initial screen is pushed and then shown; on a later show the
			// surviving current screen gets OnShow again without any push.
			if(currentScreen == null)
			{
				firstScreen = firstScreen ?? (DesignConsoleScreen)(InitialScreenType.GetConstructor(new Type[0]).Invoke(new object[0]));
				
				displayer.PushScreen(firstScreen);
				firstScreen.OnShow ();
			}
			else
			{
				currentScreen.OnShow();
			}
			
			return displayer;
		}
		
		public void OnEnable()
		{
			if(disabledSystem == null)
			{
				// Remembers the active EventSystem and disables it while the console is enabled;
				// OnDisable turns the same one back on.
				disabledSystem = EventSystem.current;
			}
			
			if(disabledSystem != null)
			{
				disabledSystem.enabled = false;
			}
		}
		
		public void OnDisable()
		{
			if(disabledSystem != null)
			{
				disabledSystem.enabled = true;	
			}
		}
		
		public void PushScreen(DesignConsoleScreen screen)
		{
			if(currentScreen != null)
			{
				// The previous screen goes onto the back stack before the new one becomes current,
				// so Back can return to it.
				screens.Add(currentScreen);
				currentScreen.OnDisappear();
			}
			
			currentScreen = screen;
			currentScreen.OnPush();
		}
		
		public void PopScreen()
		{
			currentScreen.OnPop();
			
			if(screens.Count == 0)
			{
				// Popping the last screen destroys the displayer, but currentScreen still holds
				// the popped screen, so the next show resumes it.
				Destroy(this);
				return;
			}
			
			currentScreen = screens[screens.Count - 1];
			currentScreen.OnAppear();
			
			screens.RemoveAt(screens.Count - 1);
		}
		
		public void CloseConsole()
		{
			currentScreen.OnHide();
			Destroy(this);
			GameplayConfigurationConstantsManager.SaveFile();
		}
		
		private float scale;
		
		private GUIStyle windowStyle;		
		private GUIStyle buttonStyle;

		private Rect windowRect;
		
		public Rect WindowRect
		{
			get
			{
				return windowRect;
			}
		}
		
		private void InitializeStyle()
		{
			if(scale != 0)
			{
				return;
			}
			
			// Scale is relative to a 480x320 reference, taking the smaller ratio: a 1920x1080
			// screen gives min(4, 3.375) = 3.375 and 47-point fonts. Because the scale is nonzero
			// from then on, styles are built only once.
			DesignConsoleControl.Scale = scale = Mathf.Min(Screen.width / 480f, Screen.height / 320f);
			
			windowStyle = new GUIStyle(GUI.skin.window);
			windowStyle.fontSize = (int)(14 * scale);
		
			buttonStyle = new GUIStyle(GUI.skin.button);
			buttonStyle.fontSize = (int)(14 * scale);

			// Starts the window inset by one eighth of the screen on each side, at 75% of the
			// screen's width and height.
			windowRect = new Rect(Screen.width / 8, Screen.height / 8, (int)(Screen.width * 0.75), (int)(Screen.height * 0.75));
		}
		
		private Vector2 scrollPos;
		
		private Vector2 downLocation;
		private Vector2 lastLocation;
		
		private bool canScrollFromHere;
		private bool scrolling;

		private Exception lastLoggedException;
		
		public void OnGUI()
		{
			InitializeStyle();
			
			windowRect = GUILayout.Window(1, windowRect, DesignConsole, currentScreen.WindowTitle, windowStyle);
			
			// Clamps the window back onto the screen after any drag.
			if(windowRect.x < 0)
			{
				windowRect.x = 0;
			}
			
			if(windowRect.y < 0)
			{
				windowRect.y = 0;
			}
			
			if(windowRect.xMax > Screen.width)
			{
				windowRect.x = Screen.width - windowRect.width;
			}
			
			if(windowRect.yMax > Screen.height)
			{
				windowRect.y = Screen.height - windowRect.height;
			}

		}
		
		private void DesignConsole(int id)
		{
			Vector2 t = Input.mousePosition;
			bool down = Input.GetMouseButtonDown(0);
			bool drag = Input.GetMouseButton(0);
			bool up = Input.GetMouseButtonUp(0);
			
			// Input measures y from the bottom of the screen and IMGUI from the top, so y is
			// flipped before comparing with windowRect.
			t.y = Screen.height - t.y;
			
			if(down)
			{
				downLocation = t;
				lastLocation = t;
				
				scrolling = false;
				
				Rect windowTitleLocation = windowRect;
				windowTitleLocation.height *= 0.05f;
				
				// A press in the top 5% of the window is left to GUI.DragWindow; only presses
				// below that strip start drag-scrolling.
				canScrollFromHere = !windowTitleLocation.Contains(downLocation);
			}
			
			if(canScrollFromHere && (drag || up))
			{
				Vector2 dirLastDiff = downLocation - t;
				Vector2 deltaDiff = lastLocation - t;
				
				scrollPos += deltaDiff;
				
				// Drag-scrolling counts only once the pointer moves Screen.height/32 from the
				// press point, using integer division, so 33 pixels on a 1080-high screen.
				if(!scrolling && dirLastDiff.magnitude > Screen.height / 32)
				{
					scrolling = true;
				}
				
				if(scrolling)
				{
					if(up)
					{
						// Once a real scroll has happened, the release event is consumed so a
						// button under the pointer does not register a click.
						Event.current.Use();
					}
				}
					
				lastLocation = t;
			}
			
			scrollPos = GUILayout.BeginScrollView(scrollPos);
				GUILayout.BeginVertical();
					try
					{
						currentScreen.OnGUI(this);
					}
					catch(Exception e)
					{
						GUILayout.Label("<color=red>" + e.Message + "</color>");
						
						// Shows the error in red on every pass but rethrows only when the stack
						// trace differs from the last one thrown, so an error that repeats on
						// every pass is raised once.
						if(lastLoggedException == null || lastLoggedException.StackTrace != e.StackTrace)
						{
							lastLoggedException = e;
							throw;
						}
					}
					
				GUILayout.EndVertical();
			GUILayout.EndScrollView();
			
			// With an empty back stack there is no Back button, and this Dismiss skips the OnHide
			// that CloseConsole would call.
			if(screens.Count == 0)
			{
				if(GUILayout.Button("Dismiss", buttonStyle))
				{
					Destroy(this);
					GameplayConfigurationConstantsManager.SaveFile();
				}
			}
			else
			{
				GUILayout.BeginHorizontal();
				
				if(GUILayout.Button("Back", buttonStyle))
				{
					PopScreen();
				}
				
				if(GUILayout.Button("Dismiss", buttonStyle))
				{
					CloseConsole();
				}
				
				GUILayout.EndHorizontal();
			}
			
			// The drag handle rect is in window-local coordinates and covers the top 5% of the
			// screen's height, matching the strip excluded from scrolling.
			GUI.DragWindow(new Rect(0, 0, (int)(Screen.width * 0.75), (int)(Screen.height * 0.05)));
		}
	}
}
