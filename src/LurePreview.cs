/*
 * Shows one lure as a 3D model in front of a render camera. Preview loads the lure's prefab
 * asynchronously, then replaces the old model, centers the new one under a rotatable pivot and
 * runs one animation step to pose it. Physics gravity is zero while the component is enabled and
 * is restored on disable.
 */
using UnityEngine;
using System;

public class LurePreview : MonoBehaviour {

    public Camera RenderCamera;
    public Transform Pivot;
    [Range(0,1)]
    public float LurePreviewStrength = 0.4f;

    private Lure ReferenceLure;
    private LureBehavior CurrentLure;
    private Vector3 OldGravity;
    
    void OnEnable() {
        OldGravity = Physics.gravity;
        Physics.gravity = Vector3.zero;
    }

    void OnDisable() {
        // The saved gravity is written back only when it was non-zero.
        if (OldGravity != Vector3.zero) Physics.gravity = OldGravity;
    }

    public void Preview(Lure lure) {
        // Asking for the lure already shown does nothing; asking for null removes the current
        // model.
        if (ReferenceLure == lure) return;

        if (lure == null) {
            UnloadPreview();
            return;
        }

        lure.LoadPrefab(go => {
            // The old model is removed only once the new prefab has loaded, so it stays on screen
            // until then.
            UnloadPreview();
            ReferenceLure = lure;
            CurrentLure = Instantiate(go).GetComponent<LureBehavior>();

            CurrentLure.enabled = false;

            CurrentLure.transform.parent = transform;
            CurrentLure.transform.localRotation = Quaternion.identity;
            CurrentLure.transform.localPosition = Vector3.zero;

            var children = CurrentLure.GetComponentsInChildren<Transform>();
            foreach (var child in children) {
                if (child.name.Contains("teaser")) {
                    child.gameObject.tag = "NoHighlight";
                }
            }

            CurrentLure.gameObject.AddComponent<HighlightObject>();

            // The bounds start at the lure's center and grow to cover every renderer. The model is
            // then offset by the negated bounds center and reparented under the pivot placed at
            // that center.
            var bounds = new Bounds(CurrentLure.CenterOfLure, Vector3.zero);
            
            var renderers = CurrentLure.GetComponentsInChildren<Renderer>();
            foreach (var item in renderers) {
                bounds.Encapsulate(item.bounds);
            }

            CurrentLure.transform.position = -bounds.center;

            Pivot.transform.position = CurrentLure.CenterOfLure;
            Pivot.rotation = Quaternion.identity;
            Pivot.GetComponent<RotateFishOnDrag>().StopRotation();
            CurrentLure.transform.parent = Pivot.transform;
            
            CurrentLure.gameObject.SetLayerRecursively(gameObject.layer);
            var anim = CurrentLure.GetComponent<LureAnimation>();
            anim.DecayingSpeed = LurePreviewStrength;
            var oldMultiplier = anim.VelocityMultiplier;
            // For one forced FixedUpdate, the velocity multiplier is zero and position is ignored,
            // then the multiplier is restored. This poses the lure without moving it.
            anim.VelocityMultiplier = 0f;
            anim.IgnorePosition = true;
            anim.FixedUpdate();
            anim.VelocityMultiplier = oldMultiplier;
        });

        
    }

    private void UnloadPreview() {
        // Runs only when a model exists. It destroys the model and releases the prefab of the lure
        // it came from.
        if (CurrentLure) {
            Destroy(CurrentLure.gameObject);
            ReferenceLure.UnloadPrefab();
            ReferenceLure = null;
        }
    }

    private void OnDestroy()
    {
        UnloadPreview();
    }

}
