/*
 * Controls whether the design console can be opened, and keeps that setting in PlayerPrefs across
 * runs. Enabling it creates a persistent GameObject that carries the listener component. The
 * listener watches for shift-click on desktop, or a two-finger double tap on mobile, and then
 * opens the console. The listener type can be swapped while the game is running.
 */
using Rebar.Sauron;
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public static class DesignConsoleToggler
	{
		public static bool DesignConsoleEnabled
		{
			get
			{
				return consoleEnabled;
			}
			set
			{
				if(consoleEnabled != value)
				{
					// Enabling is silently ignored on devices that are not test devices; disabling
					// is always allowed.
					if(value && !TestDevice.IsTestDevice())
					{
						return;
					}
					
					consoleEnabled = value;
					
					if(consoleEnabled)
					{
						if(listener == null)
						{
							// The GameObject is created with the listener class's component
							// already on it and survives scene loads.
							listener = new GameObject("Design Console", new [] {ConsoleDisplayListenerClass});
							UnityEngine.Object.DontDestroyOnLoad(listener);
						}
						else
						{
							listener.SetActive(true);
						}
						
						// Initialize enables the console on a later run only when this stored
						// value matches.
						PlayerPrefs.SetInt("DesignConsole", 995.GetHashCode());
					}
					else
					{
						if(listener)
						{
							listener.SetActive(false);
						}
						
						PlayerPrefs.DeleteKey("DesignConsole");
					}
				}
			}
		}
		
		public static bool DesignConsoleDisplaying
		{
			get
			{
				// activeDisplayer becomes null under Unity's object comparison once that displayer
				// is destroyed.
				return DesignConsoleEnabled && activeDisplayer != null;
			}
		}
		
		public static Type ConsoleDisplayListenerClass
		{
			get
			{
				return consoleDisplayListenerClass;
			}
			set
			{
				if(value != consoleDisplayListenerClass)
				{
					if(listener)
					{
						// Removes the component of the old type before adding the new one, so
						// exactly one listener stays on the object.
						Component old = listener.GetComponent(consoleDisplayListenerClass);
						UnityEngine.Object.Destroy(old);
					}
					
					consoleDisplayListenerClass = value;
					
					if(listener)
					{
						listener.AddComponent(value);
					}
				}
			}
		}
		
		private static bool consoleEnabled = false;
		private static GameObject listener;
		
		private static DesignConsoleDisplayer activeDisplayer;
		
		private static Type consoleDisplayListenerClass = typeof(ConsoleDisplayListener);
		
		public static void Initialize()
		{
			DesignConsoleEnabled = PlayerPrefs.HasKey("DesignConsole") && PlayerPrefs.GetInt("DesignConsole") == 995.GetHashCode();
		}
		
		///<summary>
		///The default class that will listen for the design console key combo during gameplay (usually shift-click)
		///To change the application-wide method of listening for the key combo, change ConsoleDisplayListenerClass.
		///</summary>
		public class ConsoleDisplayListener : MonoBehaviour
		{
			protected DesignConsoleDisplayer DisplayDesignConsole()
			{
				RequestParameters.Instance.Cheated = true;
				// Marks the session as cheated before opening the console, then records the new
				// displayer for DesignConsoleDisplaying.
				return activeDisplayer = DesignConsoleDisplayer.ShowDesignConsole(transform.root.gameObject);
			}
			
			/// <summary>
			/// Subclasses can override this to block opening the console at certain moments.
			/// </summary>
			protected virtual bool ShouldDisplayConsoleNow{get{return true;}}
			
			protected virtual void Update()
			{
				//On Desktop machines and webplayers, just shift-click to enable the console
				if(Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
				{
					if(Input.GetMouseButtonDown(0))
					{
						if((Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)))
						{	
							if(ShouldDisplayConsoleNow)
							{
								DisplayDesignConsole();
							}
						}
					}
				}
				else
				{
					int doubleTaps = 0;
					
					for(int i = 0; i < Input.touchCount; i++)
					{
						var touch = Input.GetTouch(i);

						if (touch.phase != TouchPhase.Canceled && touch.tapCount > 1) {
							doubleTaps++;
						}
					}
					
					// Needs at least two touches that each have a tap count above 1, which in
					// practice means a double tap with two fingers.
					if(doubleTaps > 1 && ShouldDisplayConsoleNow)
					{
						DisplayDesignConsole();
					}
				}
			}
		}
	}
}
