/*
 * Shows a "Files" debug-console screen that lists the app's storage paths and lets you browse the
 * persistent data folder. Each handler gets the directory or file it acts on from the clicked
 * button's Context. It builds a new screen and pushes it onto the displayer's stack. Browsing runs
 * from directory listing to file details, and from there to viewing or deleting the file. Deleting
 * pops back through those screens and pushes a fresh listing of the file's folder.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleFilesScreen : DesignConsoleScreen {
	
	public DesignConsoleFilesScreen() : base("Files")
	{
		AddText("<b>Data Path:</b>\n" + Application.dataPath);
		AddText("<b>Persistent Data Path:</b>\n" + ApplicationUtils.PersistentDataPath);
		AddText("<b>(Device Reported):</b>\n" + Application.persistentDataPath);
		AddText("<b>Streaming Assets Path:</b>\n" + Application.streamingAssetsPath);
		AddText("<b>Temporary Cache Path:</b>\n" + ApplicationUtils.TemporaryCachePath);
		AddText("<b>(Device Reported):</b>\n" + Application.temporaryCachePath);
		// The path string becomes the button's Context, which BrowseData casts back to string.
		AddButton("Browse Persistent Data", BrowseData, ApplicationUtils.PersistentDataPath);
	}
	
	private void BrowseData(DesignConsoleButtonControl.ButtonClickParameters parameters) 
	{
		string browseTarget = (string)parameters.Context;
		
		DirectoryInfo dir = new DirectoryInfo(browseTarget);
		// The title is the full path with as many leading characters cut as
		// Application.persistentDataPath has.
		DesignConsoleScreen screen = new DesignConsoleScreen(dir.FullName.Substring(Application.persistentDataPath.Length));
		DesignConsoleControl[] files = CreateAllEntries(dir);
		foreach( var file in files ) {
			screen.AddControl(file);
		}
		parameters.Displayer.PushScreen(screen);
	}
	
	/// <summary>
	/// Subdirectories come first as buttons that recurse into BrowseData with their path string.
	/// Files follow as indented buttons showing the byte size, and each passes its FileInfo to
	/// ShowFile.
	/// </summary>
	private DesignConsoleControl[] CreateAllEntries(DirectoryInfo dir)
	{
		List<DesignConsoleControl> controls = new List<DesignConsoleControl>();
		foreach( var d in dir.GetDirectories() ) {
			DesignConsoleButtonControl button = new DesignConsoleButtonControl(
				d.Name,
				BrowseData,
				d.FullName
			);
			controls.Add(button);
		}
		foreach( var f in dir.GetFiles() ) {
			controls.Add(new DesignConsoleButtonControl(
				"     <b>" + f.Name + "</b> - " + f.Length + "b",
				ShowFile,
				f
			));
		}
		return controls.ToArray();
	}
	
	private void ShowFile(DesignConsoleButtonControl.ButtonClickParameters parameters) 
	{
		FileInfo file = (FileInfo)parameters.Context;
		
		DesignConsoleScreen screen = new DesignConsoleScreen(file.FullName.Substring(Application.persistentDataPath.Length));
		screen.AddText("<b>Size</b>: " + file.Length);
		screen.AddText("<b>Attributes</b>: " + file.Attributes);
		screen.AddText("<b>Creation Time</b>: " + file.CreationTime);
		screen.AddText("<b>Last Write Time</b>: " + file.LastWriteTime);
		screen.AddButton("View File", ViewFile, file);
		screen.AddButton("Delete File", ConfirmDeleteFile, file);
		
		parameters.Displayer.PushScreen(screen);
	}
	
	private void ViewFile(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		FileInfo file = (FileInfo)parameters.Context;
		
		DesignConsoleScreen screen = new DesignConsoleScreen(file.FullName.Substring(Application.persistentDataPath.Length));
		// The whole file is read into one text control.
		using( StreamReader reader = file.OpenText() ) {
			screen.AddText(reader.ReadToEnd());
		}
	
		parameters.Displayer.PushScreen(screen);
	}
	
	private void ConfirmDeleteFile(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		FileInfo file = (FileInfo)parameters.Context;
			
		DesignConsoleScreen screen = new DesignConsoleScreen("Confirm Delete");
		screen.AddText("Are you sure you want to delete");
		screen.AddText(file.FullName);
		// The three pops remove this confirm screen, the file details screen and the stale
		// directory listing. Context is then switched to the folder's path string, because
		// BrowseData casts it to string, and a refreshed listing is pushed.
		screen.AddButton("Delete", (subparams) => {
			file.Delete();
			subparams.Displayer.PopScreen();
			subparams.Displayer.PopScreen();
			subparams.Displayer.PopScreen();
			parameters.Context = file.DirectoryName;
			this.BrowseData(parameters);
		});
		screen.AddButton("Cancel", (subparams) => {
			subparams.Displayer.PopScreen();
		});
		
		parameters.Displayer.PushScreen(screen);
	}
	
}
