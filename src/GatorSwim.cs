/*
 * Moves the object forward at speed units per second each frame, and destroys it once its child
 * renderer is off-screen, but only after delay seconds.
 */
using UnityEngine;

public class GatorSwim : MonoBehaviour
{
    public float delay = 20;
    public float speed = 1;
    Renderer GatorBody;
    bool live;

    // Use this for initialization
    void Start ()
    {
        GatorBody = GetComponentInChildren<Renderer>();
        Invoke("FlagIt", delay);
    }

    // Update is called once per frame
    void Update ()
    {
        transform.Translate(Vector3.forward * Time.deltaTime * speed);
        // The delay lets the object come into view before invisibility can remove it.
        if (live && !(GatorBody.isVisible))
        {
            Destroy(gameObject);
        }
    }

    void FlagIt()
    {
        live = true;
    }
}
