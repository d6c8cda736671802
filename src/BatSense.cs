/*
 * Flies a bat along its local negative Z axis, and after each straight stretch of random length it
 * either turns by a random pitch and yaw or, at or below minHeight, pitches by a fixed 20 degrees
 * and keeps a shorter stretch. The bat destroys itself when it drops below y = 0, when it is
 * disabled, or after 3 seconds out of every camera's view.
 */
using UnityEngine;
using System.Collections;

public class BatSense : MonoBehaviour {

  public float flightSpeed = 1.25f;
  public float orientRange = 45;
  public float straightDuration;
  public float minHeight = 0.5f;
  public float timer;

  public float newXturn;
  public float newYturn;

  // Use this for initialization
  void Start ()
  {
    straightDuration = Random.Range(1f, 3f);
  }

  // Update is called once per frame
  void Update ()
  {
    // Speed is in units per second because it is scaled by frame time, and the minus sign moves
    // the bat backward along its own forward axis.
    transform.Translate (Vector3.forward * -flightSpeed * Time.deltaTime);

    Vector3 pos = transform.position;

    if (pos.y < 0)
    {
      Destroy(gameObject);
    }
      timer += Time.deltaTime;

      if (timer >= straightDuration)
      {
         // The height test uses the position after this frame's move, so a bat at minHeight or
         // lower gets the fixed pitch instead of a random turn.
         if (transform.position.y > minHeight)
            {
              Turn();
             }
            else
            {
              TurnUp();
            }
        timer = 0;
      }


  }

  void OnDisable ()
  {
    Destroy(gameObject);
  }

  void OnBecameInvisible ()
  {
    // StartCoroutine cannot run on an inactive or disabled component, hence the check; a bat that
    // becomes visible again within 3 seconds is kept.
    if (isActiveAndEnabled)
      StartCoroutine(DestroyLater(3f));
  }

  void OnBecameVisible ()
  {
    // Stops the pending DestroyLater countdown, along with any other coroutine on this component.
    StopAllCoroutines();
  }

  IEnumerator DestroyLater(float delay) {
    yield return new WaitForSeconds(delay);

    Destroy(gameObject);
  }

  void Turn()
  {
    newXturn = Random.Range(-orientRange, orientRange);
    newYturn = Random.Range(-orientRange, orientRange);

    transform.Rotate(newXturn,newYturn,0);
    straightDuration = Random.Range(2f, 10f);
  }

  void TurnUp()
  {
    newXturn = 20f;
    newYturn = Random.Range(-orientRange, orientRange);

    transform.Rotate(newXturn,newYturn,0);
    straightDuration = Random.Range(0.5f, 3f);
  }
}
