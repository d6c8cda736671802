/*
 * Reports whether a pointer is held on this selectable: pointer down sets a flag, and pointer up
 * clears it.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FightingRingButton : Selectable
{
    private bool Touched;

    public bool Touching
    {
        get
        {
            return isActiveAndEnabled && Touched;
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        Touched = false;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        Touched = true;
    }

    private void Update()
    {
        // Also clears the flag whenever mouse button 0 is no longer held, even if no pointer-up
        // event arrived.
        if (Touched && !UnityEngine.Input.GetMouseButton(0))
        {
            Touched = false;
        }
    }
}
