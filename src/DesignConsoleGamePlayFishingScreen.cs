/*
 * Fishing tuning screen. Each slider edits a field of the shared GameplayConfigurationConstants in
 * place, and a button generates sample legendary names that are never repeated on this screen.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util.DesignConsole;

public partial class DesignConsoleGamePlayFishingScreen : DesignConsoleScreen
{

	/// <summary>
	/// Created on first use. It holds every name this screen instance has generated.
	/// </summary>
	List< string > UsedNames;
	
	private GameplayConfigurationConstants Consts 
	{ 
		get 
		{ 
			return GameplayConfigurationConstants.Instance; 
		} 
	}

	public DesignConsoleGamePlayFishingScreen() : base( "Fishing" )
	{
		AddText( "<b>Fish</b>", false );
		// Passing the field by ref lets the slider read and write the constant directly, so
		// changes apply at once without any separate save step.
		AddSlider( "Big Jump Duration", 0.1f, 2.5f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.FishBigJumpDuration );
		} );	
		AddSlider( "Big Jump Time Scale", 0.1f, 1f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.FishBigJumpTimeScale );
		} );	
		AddSlider( "Little Jump Duration", 0.1f, 2.5f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.FishLittleJumpDuration );
		} );	
		AddSlider( "Little Jump Time Scale", 0.1f, 1f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.FishLittleJumpTimeScale );
		} );	
		AddButton( "Generate Name", DisplayName );
		AddText( "<b>Lure</b>", false );
		// The integer bounds widen to floats, giving a range of 1 to 6.
		AddSlider( "Base Attraction Radius", 1, 6, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.LureBaseAttractionRadius );
		} );	
		AddSlider( "Strike Attraction Radius", 0.1f, 2f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.LureStrikeRadius );
		} );	
		AddText( "<b>Fighting</b>", false );
		AddSlider( "Medium Fish Boost Time", 0.5f, 2f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.MediumQTEDuration );
		} );	
		AddSlider( "Large Fish Boost Time", 0.5f, 2f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.LargeQTEDuration );
		} );
		AddSlider( "Monster Fish Boost Time", 0.5f, 2f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.MonsterQTEDuration );
		} );	
		AddSlider( "Legendary Fish Boost Time", 0.5f, 2f, delegate( DesignConsoleSliderControl.FloatReferenceCallback callback ) 
		{
			callback( ref Consts.LegendaryQTEDuration );
		} );		
	}

	/// <summary>
	/// The names used so far are passed to RandomLegendaryName. Each new name is recorded and
	/// appended as text at the bottom of this screen, so repeated clicks build a growing list.
	/// </summary>
	private void DisplayName( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		if( UsedNames == null )
		{
			UsedNames = new List< string >();
		}

		string newName = Fish.RandomLegendaryName( UsedNames );
		UsedNames.Add( newName );
		AddText( newName );
	}
}
