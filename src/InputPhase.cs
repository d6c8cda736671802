/*
 * Tracks the pointer each frame in viewport or world coordinates and records timestamped
 * positions. From these it works out the direction of a flick and whether a flick happened.
 * Subclasses read the tracked positions and override the begin and end hooks.
 */
using System;
using Rebar.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using Rebar.Util.DesignConsole;

/// <summary>
/// Phase that tracks pointer input and detects flicks
/// </summary>
public class InputPhase : GenericPhase
{
	private const float FlickDuration = 0.2f;
	private const int HistoryCount = 20;

	/// <summary>
	/// Positions are stored with unscaled timestamps, so flick detection still works while time is
	/// frozen.
	/// </summary>
	private TimedList<Vector3> History = new TimedList<Vector3>(HistoryCount, -1, FlickDuration);


	public bool InputDisabled { get; set; }

	protected Vector3 StartPosition { get; private set; }
	protected Vector3 PreviousPosition { get; private set; }
	protected Vector3 CurrentPosition { get; private set; }

	protected virtual bool InputBegan { get { return Input.GetMouseButtonDown(0) && !InputDisabled && !DesignConsoleToggler.DesignConsoleDisplaying; } }
	protected virtual bool InputEnded { get { return Input.GetMouseButtonUp(0); } }
	protected virtual bool InputActive { get { return Input.GetMouseButton(0) && !InputDisabled && !DesignConsoleToggler.DesignConsoleDisplaying; } }

	/// <summary>
	/// Vector2.Angle gives 0 to 180, and the sign is set from horizontal direction. A delta of
	/// (1,1) gives 45, and (-1,1) gives -45.
	/// </summary>
	protected float GetCurrentAngle()
	{
		var currentPosition = CurrentPosition;

		if (History.Empty)
			return 0.0f;

		// The start point is the oldest sample within the last FlickDuration seconds, so slow
		// drags do not count.
		var startPosition = History.GetOldestElement(FlickDuration);
		var delta = currentPosition - startPosition;
		if (delta == Vector3.zero)
			return 0f;

		float ret = Vector2.Angle(Vector2.up, delta);
		if (startPosition.x > currentPosition.x)
			ret *= -1;
		return ret;
	}

	protected bool CheckFlicked(float minDistance, float maxDistance, out float percent)
	{
		percent = 0;
		if (!InputActive && !InputEnded)
			return false;

		if (History.Empty)
			return false;

		var currentPosition = History.GetMostRecentElement();
		var startPosition = History.GetOldestElement(FlickDuration);
		var delta = (Vector2)(currentPosition - startPosition);


		// Either axis alone can reach the threshold. With minDistance 0.5, a delta of (0.3, 0.6)
		// counts as a flick.
		var flicked = Mathf.Abs(delta.x) >= minDistance || Mathf.Abs(delta.y) >= minDistance;
		if (!flicked)
			return false;

		// An infinite maximum always reports full strength.
		if (Single.IsInfinity(maxDistance))
			percent = 1.0f;
		else
			percent = Mathf.Clamp01(delta.magnitude / maxDistance);
		return true;
	}


	/// <summary>
	/// Use this method instead of setting StartPosition yourself. Unlike, setting StartPosition,
	/// this method also resets History, which allows you to begin checking for flicks based on
	/// the new StartPosition, instead of based on an outdated flick if you were to simply set StartPosition yourself.
	/// </summary>
	protected void ResetStartPosition()
	{
		History.Clear();
		var newPosition = CurrentPosition;
		StartPosition = newPosition;
		PreviousPosition = newPosition;
	}

	private void UpdateCurrentPosition()
	{
		var location = (UseViewportCoordinates ? Camera2D.ScreenToViewportPoint(Input.mousePosition) : Camera2D.ScreenToWorldPoint(Input.mousePosition));
		location.z = 0;
		PreviousPosition = CurrentPosition;
		CurrentPosition = location;
		History.Add(location, Time.unscaledTime);
	}

	protected override void Update()
	{
		base.Update();
		
		// On press, the new position is recorded and then the history is cleared, so samples start
		// from the next held frame. PreviousPosition equals CurrentPosition, so there is no jump.
		// InputEnded is checked before InputActive, so the release frame does not record a
		// position.
		if (InputBegan)
		{
			UpdateCurrentPosition();
			ResetStartPosition();
			OnBeginInput();
		}
		else if (InputEnded)
		{
			OnEndInput();
		}
		else if (InputActive)
		{
			UpdateCurrentPosition();
		}
	}

	protected virtual void OnBeginInput() { }
	protected virtual void OnEndInput() { }

	protected virtual bool UseViewportCoordinates { get { return false; } }

	protected override void OnDisable()
	{
		base.OnDisable();
		// Only StartPosition is cleared on disable. The history and the other positions stay until
		// the next press.
		StartPosition = Vector3.zero;
	}
}
