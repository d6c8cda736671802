/*
 * Drives a fish's thrash animation: while enabled it sets the Animator's "Fighting" flag, and each
 * frame eases "FightAmount" toward a random target in 0–1 that is re-picked every 0.1–0.3 seconds.
 */
using UnityEngine;

public class FishThrashBehavior : MonoBehaviour {
  float FightAmountChangeTime = 0;

  float FightAmount
  {
    get{
            return GetComponent<Animator>().GetFloat("FightAmount");
        }
    set{
            GetComponent<Animator>().SetFloat("FightAmount", value);
        }
  }

  float TargetFightAmount;
  
  // Use this for initialization
  void OnEnable () 
  {
        GetComponent<Animator>().SetBool("Fighting",true);
  }

  void OnDisable()
  {
        Animator anim = GetComponent<Animator>();
        if(anim && anim.isActiveAndEnabled)
        {
            anim.SetBool("Fighting",false);
        }
  }

  // Update is called once per frame
  void Update () 
  {
        FightAmountChangeTime-=Time.deltaTime;
        if(FightAmountChangeTime <= 0)
        {
            TargetFightAmount = Random.value;
            FightAmountChangeTime = Random.Range(0.1f,0.3f);
        }

        // Moves at most one unit per second, so a full swing of 1.0 takes longer than a target
        // lasts and rarely completes.
        FightAmount = Mathf.MoveTowards(FightAmount, TargetFightAmount,Time.deltaTime);
  }
}
