/*
 * Finished destroys ToDestroy when it is set and still exists, and this GameObject otherwise.
 */
using UnityEngine;

public class DestroyOnFinish : MonoBehaviour {
    public GameObject ToDestroy;

    void Finished() {
        if (ToDestroy) {
            Destroy(ToDestroy);
        } else {
            Destroy(gameObject);
        }
    }
}
