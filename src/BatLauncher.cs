/*
 * Spawns groups of bat prefabs at random intervals. Update adds up time, and once the interval
 * passes, Launch creates the whole group as children of this object, resets the timer and picks a
 * new interval and group size.
 */
using UnityEngine;

public class BatLauncher : MonoBehaviour {

    public GameObject batPrefab;

    public int flightGroup;
    public float spawnInterval;
    public float timer;

    // Use this for initialization
    void Start ()
    {

    spawnInterval = Random.Range(3.0f ,80.0f);
    // Integer Random.Range excludes its upper bound, so a group holds 2 to 19 bats, while the
    // float interval runs 3 to 80 seconds inclusive.
    flightGroup = Random.Range(2, 20);

    }

    // Update is called once per frame
    void Update ()
    {

      timer += Time.deltaTime;

      if (timer >= spawnInterval)
      {
        Launch();
      }
    }

    void Launch ()
    {
      for (int i = 0; i <flightGroup; i++)
      {

        GameObject bat = Instantiate(batPrefab, transform.position, transform.rotation);
        bat.transform.parent = transform;
       }
       timer = 0;
       spawnInterval = Random.Range(3.0f ,80.0f);
       flightGroup = Random.Range(2, 20);
    }
}
